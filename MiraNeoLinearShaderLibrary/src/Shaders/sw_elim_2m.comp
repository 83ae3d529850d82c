// Copies TIME1 samples of each pair (y) of one base, from its travel time on, into za.

layout(std430, binding = 0) readonly buffer Data { float data[]; };
layout(std430, binding = 1) writeonly buffer Za { float za[]; };

uniform int u_base;
uniform float u_speed;

void main()
{
    int t = int(gl_GlobalInvocationID.x);
    int idx = BASE_ONE_ASCANS[gl_GlobalInvocationID.y] + u_base - 1;
    int more = int(roundEven(float(u_base) * SENSOR_STEP / u_speed));

    za[idx * TIME1 + t] = data[idx * VECTOR_LENGTH + t + more];
}
