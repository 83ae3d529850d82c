// Surface wave template SH shared by bases u_baseStart .. u_baseEnd: the sum of their S, each
// shifted by its travel time, damped from sample 2 * delay - 1.
// Twin of WaveEliminationMath.EliminateSurfaceWaveSeveralBases.

layout(std430, binding = 0) readonly buffer S { float s[]; };
layout(std430, binding = 2) writeonly buffer Sh { float sh[]; };

uniform int u_baseStart;
uniform int u_baseEnd;
uniform float u_speed;
uniform int u_delay;

void main()
{
    int i = int(gl_GlobalInvocationID.x);
    int second = u_delay * 2 - 1;

    float u = 0.0;
    for (int b = u_baseStart; b <= u_baseEnd; b++)
    {
        int more = int(roundEven(float(b) * SENSOR_STEP / u_speed));
        if (i < VECTOR_LENGTH - more)
        {
            u += s[(b - 1) * VECTOR_LENGTH + i + more];
        }
    }
    if (second <= i)
    {
        u /= exp(float(i - second) * 0.02);
    }

    sh[i] = u;
}
