// Chooses the factor of each pair (x) and base (y): the last trial whose spread fell below the
// trial before it, else 0.

layout(std430, binding = 0) readonly buffer Mp { float mp[]; };
layout(std430, binding = 1) writeonly buffer Ka { float ka[]; };

void main()
{
    uint pair = gl_GlobalInvocationID.x;
    uint base = gl_GlobalInvocationID.y;
    uint offset = base * MP_ITEM_SIZE + pair * KAIN;

    float value = 0.0;
    for (int i = 1; i < KAIN; i++)
    {
        if (mp[2 * (offset + i)] < mp[2 * (offset + i - 1)])
        {
            value = mp[2 * (offset + i) + 1];
        }
    }

    ka[base * VECTOR_COUNT + pair] = value;
}
