// Surface wave template sh(base, t): mean of the vectors of all pairs of one sensor offset (base),
// damped after TIME2. One row per base (y). Twin of WaveEliminationTriangleMath.EliminateSurfaceWave.

layout(std430, binding = 0) readonly buffer Data { float data[]; };
layout(std430, binding = 1) readonly buffer BaseInd { int baseInd[]; };
layout(std430, binding = 2) writeonly buffer Sh { float sh[]; };

uniform int u_timeCount;
#ifndef TIME2
uniform int u_time2;
#define TIME2 u_time2
#endif

void main()
{
    int t = int(gl_GlobalInvocationID.x);
    uint base = gl_GlobalInvocationID.y;

    float value = 0.0;
    if (t < u_timeCount)
    {
        int count = 0;
        for (int i = 0; i < BASE_ITEM_SIZE; i++)
        {
            int index = baseInd[base * BASE_ITEM_SIZE + i];
            if (index != 0)
            {
                count++;
                value += data[(index - 1) * VECTOR_LENGTH + t];
            }
        }
        value /= float(count);
        if (float(t) >= float(TIME2))
        {
            value /= exp((float(t) - float(TIME2)) * 0.02);
        }
    }

    sh[base * VECTOR_LENGTH + t] = value;
}
