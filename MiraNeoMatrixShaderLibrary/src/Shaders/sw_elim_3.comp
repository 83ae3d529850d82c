// Standard deviation of za(base, pair) over TIME1 samples (GetSTD_OL).

layout(std430, binding = 0) readonly buffer Za { float za[]; };
layout(std430, binding = 1) writeonly buffer Dza { float dza[]; };

void main()
{
    uint pair = gl_GlobalInvocationID.x;
    uint base = gl_GlobalInvocationID.y;
    uint offset = base * ZA_ITEM_SIZE + pair * TIME1;

    float mean = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        mean += za[offset + i];
    }
    mean /= float(TIME1);

    float std = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        float value = za[offset + i] - mean;
        std += value * value;
    }

    dza[base * VECTOR_COUNT + pair] = sqrt(std / float(TIME1 - 1));
}
