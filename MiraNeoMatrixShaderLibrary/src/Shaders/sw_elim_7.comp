// Subtracts the scaled template from the first samples of every pair of a base (z).

layout(std430, binding = 0) readonly buffer Sh { float sh[]; };
layout(std430, binding = 1) readonly buffer Ka { float ka[]; };
layout(std430, binding = 2) readonly buffer BaseInd { int baseInd[]; };
layout(std430, binding = 3) buffer Data { float data[]; };

void main()
{
    uint t = gl_GlobalInvocationID.x;
    uint slot = gl_GlobalInvocationID.y;
    uint base = gl_GlobalInvocationID.z;

    int index = baseInd[base * BASE_ITEM_SIZE + slot];
    if (index != 0)
    {
        uint pos = (index - 1) * VECTOR_LENGTH + t;
        data[pos] = data[pos] - sh[base * VECTOR_LENGTH + t] * ka[base * VECTOR_COUNT + index - 1];
    }
}
