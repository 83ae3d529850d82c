// SAFT of the linear array over its sensor pairs (k < l), rows from 1. A pixel reached by a
// saturated sample is set to the output level. Twin of SaftMath.Process in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) readonly buffer InputData { float inputData[]; };
layout(std430, binding = 1) readonly buffer OverflowData { int overflowCount; int overflowFlags[]; };
layout(std430, binding = 2) writeonly buffer OutputData { float outputData[]; };

uniform float u_resolution;
uniform float u_pos0;
uniform float u_freqSpeed;
uniform float u_freqDelay;
uniform int u_signalLength;

void main()
{
    int ix = int(gl_GlobalInvocationID.x);
    int iy = int(gl_GlobalInvocationID.y);

    if (iy == 0)
    {
        return;
    }

    float recY = u_resolution * float(iy);
    recY *= recY;

    int v = -1;
    bool overflow = false;
    float reSaft = 0.0;
    float imSaft = 0.0;

    for (int k = 0; k < SENSORS_COUNT - 1; k++)
    {
        for (int l = k + 1; l < SENSORS_COUNT; l++)
        {
            v++;
            float recX = u_resolution * float(ix) - u_pos0 - SENSOR_STEP * float(k);
            recX *= recX;
            float recX2 = u_resolution * float(ix) - u_pos0 - SENSOR_STEP * float(l);
            recX2 *= recX2;

            float rc1 = recX + recY;
            float rc2 = recX2 + recY;

            int index = int((sqrt(rc1) + sqrt(rc2)) * u_freqSpeed + u_freqDelay + 0.5);
            if (index < u_signalLength)
            {
                int pos = v * VECTOR_LENGTH + index;
                if (overflowFlags[pos] != 0)
                {
                    overflow = true;
                }

                float weight = sqrt(recY / rc1 * (recY / rc2));
                reSaft += inputData[2 * pos] * weight;
                imSaft += inputData[2 * pos + 1] * weight;
            }
        }
    }

    float level = OUTPUT_LEVEL;
    if (!overflow)
    {
        reSaft /= float(VECTOR_COUNT);
        imSaft /= float(VECTOR_COUNT);
        level = min(sqrt(reSaft * reSaft + imSaft * imSaft), OUTPUT_LEVEL);
    }

    outputData[iy * DATA_WIDTH + ix] = level;
}
