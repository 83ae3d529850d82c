// Standard deviation of the first TIME1 samples of the template of each base (GetSTD_OL).

layout(std430, binding = 0) readonly buffer Sh { float sh[]; };
layout(std430, binding = 1) writeonly buffer Dus { float dus[]; };

void main()
{
    uint base = gl_GlobalInvocationID.x;
    uint offset = base * VECTOR_LENGTH;

    float mean = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        mean += sh[offset + i];
    }
    mean /= float(TIME1);

    float std = 0.0;
    for (int i = 0; i < TIME1; i++)
    {
        float value = sh[offset + i] - mean;
        std += value * value;
    }

    dus[base] = sqrt(std / float(TIME1 - 1));
}
