// For each trial factor (x) and vector (y): the spread left after subtracting the scaled
// template, kai = (std, factor). Twin of WaveEliminationMath.OptimizeBySTD.

layout(std430, binding = 0) readonly buffer Za { float za[]; };
layout(std430, binding = 1) readonly buffer ZaStd { float zaStd[]; };
layout(std430, binding = 2) readonly buffer Sh { float sh[]; };
layout(std430, binding = 3) readonly buffer Params { float shStd; };
layout(std430, binding = 4) writeonly buffer Kai { float kai[]; };

void main()
{
    uint trial = gl_GlobalInvocationID.x;
    uint vector = gl_GlobalInvocationID.y;
    uint offset = vector * TIME1;

    float k = (0.3 + float(trial) / 50.0) * zaStd[vector] / shStd;

    float mean = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        mean += za[offset + i] - sh[i] * k;
    }
    mean /= float(TIME1);

    float std = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        float value = (za[offset + i] - sh[i] * k) - mean;
        std += value * value;
    }

    uint pos = vector * KAIN + trial;
    kai[2 * pos] = sqrt(std / float(TIME1 - 1));
    kai[2 * pos + 1] = k;
}
