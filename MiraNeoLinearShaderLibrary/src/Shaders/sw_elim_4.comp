// Subtracts the scaled template from the first TIME1 samples of each pair (y) of one base.

layout(std430, binding = 0) readonly buffer Sh { float sh[]; };
layout(std430, binding = 1) readonly buffer Ka { float ka[]; };
layout(std430, binding = 2) buffer Data { float data[]; };

uniform int u_base;

void main()
{
    int t = int(gl_GlobalInvocationID.x);
    int idx = BASE_ONE_ASCANS[gl_GlobalInvocationID.y] + u_base - 1;
    int pos = idx * VECTOR_LENGTH + t;

    data[pos] = data[pos] - sh[t] * ka[idx];
}
