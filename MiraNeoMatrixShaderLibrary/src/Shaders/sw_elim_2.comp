// Copies the first TIME1 samples of every pair of a base (z) into za(base, pair).

layout(std430, binding = 0) readonly buffer Data { float data[]; };
layout(std430, binding = 1) readonly buffer BaseInd { int baseInd[]; };
layout(std430, binding = 2) writeonly buffer Za { float za[]; };

void main()
{
    uint t = gl_GlobalInvocationID.x;
    uint slot = gl_GlobalInvocationID.y;
    uint base = gl_GlobalInvocationID.z;

    int index = baseInd[base * BASE_ITEM_SIZE + slot];
    if (index != 0)
    {
        za[base * ZA_ITEM_SIZE + (index - 1) * TIME1 + t] = data[(index - 1) * VECTOR_LENGTH + t];
    }
}
