// Surface wave template SH of one base: S(base) up to the samples its delay leaves, damped from
// sample 2 * delay - 1. Twin of WaveEliminationMath.EliminateSurfaceWaveSingleBase.

layout(std430, binding = 0) readonly buffer S { float s[]; };
layout(std430, binding = 2) writeonly buffer Sh { float sh[]; };

uniform int u_base;
uniform float u_speed;
uniform int u_delay;

void main()
{
    int i = int(gl_GlobalInvocationID.x);

    int a = int(roundEven(float(u_base) * SENSOR_STEP / u_speed));
    int second = u_delay * 2 - 1;

    float u = 0.0;
    if (i < VECTOR_LENGTH - a)
    {
        u = s[(u_base - 1) * VECTOR_LENGTH + i];
    }
    if (second <= i)
    {
        u = u / exp(float(i - second) * 0.02);
    }

    sh[i] = u;
}
