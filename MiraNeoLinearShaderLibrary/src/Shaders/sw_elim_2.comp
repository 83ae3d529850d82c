// Copies the first TIME1 samples of each pair (y) of one base into za.

layout(std430, binding = 0) readonly buffer Data { float data[]; };
layout(std430, binding = 1) writeonly buffer Za { float za[]; };

uniform int u_base;

void main()
{
    int t = int(gl_GlobalInvocationID.x);
    int idx = BASE_ONE_ASCANS[gl_GlobalInvocationID.y] + u_base - 1;

    za[idx * TIME1 + t] = data[idx * VECTOR_LENGTH + t];
}
