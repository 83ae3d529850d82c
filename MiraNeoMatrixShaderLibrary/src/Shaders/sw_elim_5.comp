// For each trial factor (x), pair (y) and base (z): the spread left after subtracting the scaled
// template, mp = (std, factor). Twin of WaveEliminationTriangleMath.OptimizeBySTD.

layout(std430, binding = 0) readonly buffer Sh { float sh[]; };
layout(std430, binding = 1) readonly buffer Za { float za[]; };
layout(std430, binding = 2) readonly buffer Dza { float dza[]; };
layout(std430, binding = 3) readonly buffer Dus { float dus[]; };
layout(std430, binding = 4) writeonly buffer Mp { float mp[]; };

void main()
{
    uint trial = gl_GlobalInvocationID.x;
    uint pair = gl_GlobalInvocationID.y;
    uint base = gl_GlobalInvocationID.z;

    uint shOffset = base * VECTOR_LENGTH;
    uint zaOffset = base * ZA_ITEM_SIZE + pair * TIME1;

    uint pos = base * MP_ITEM_SIZE + pair * KAIN + trial;

    // A pair outside this base has an empty za row: its spread stays 0 for every factor, so
    // no factor is chosen for it, as with a flat row of the base itself.
    float spread = dza[base * VECTOR_COUNT + pair];
    if (spread == 0.0)
    {
        mp[2 * pos] = 0.0;
        mp[2 * pos + 1] = 0.0;
        return;
    }

    float ka = (0.3 + float(trial) / 50.0) * spread / dus[base];

    float mean = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        mean += za[zaOffset + i] - sh[shOffset + i] * ka;
    }
    mean /= float(TIME1);

    float std = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        float value = (za[zaOffset + i] - sh[shOffset + i] * ka) - mean;
        std += value * value;
    }

    mp[2 * pos] = sqrt(std / float(TIME1 - 1));
    mp[2 * pos + 1] = ka;
}
