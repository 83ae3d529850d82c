// Chooses the factor of each vector: the last trial whose spread fell below the trial before
// it, else 0.

layout(std430, binding = 0) readonly buffer Kai { float kai[]; };
layout(std430, binding = 1) writeonly buffer Ka { float ka[]; };

void main()
{
    uint offset = gl_GlobalInvocationID.x * KAIN;

    float value = 0.0;
    for (uint i = 1; i < KAIN; i++)
    {
        if (kai[2 * (offset + i)] < kai[2 * (offset + i - 1)])
        {
            value = kai[2 * (offset + i) + 1];
        }
    }

    ka[gl_GlobalInvocationID.x] = value;
}
