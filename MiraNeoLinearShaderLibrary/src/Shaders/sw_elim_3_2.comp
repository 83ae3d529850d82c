// Standard deviation of each za row (one invocation per vector).

layout(std430, binding = 0) readonly buffer Za { float za[]; };
layout(std430, binding = 1) writeonly buffer ZaStd { float zaStd[]; };

void main()
{
    uint offset = gl_GlobalInvocationID.x * TIME1;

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

    zaStd[gl_GlobalInvocationID.x] = sqrt(std / float(TIME1 - 1));
}
