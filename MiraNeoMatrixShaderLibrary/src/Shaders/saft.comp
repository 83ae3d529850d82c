// SAFT over every ordered pair of distinct sensors (full matrix), rows from 1.
// Twin of SaftMath in MiraNeoMatrixCpuLibrary. CRACK keeps only pairs across the middle.

layout(std430, binding = 0) readonly buffer InputData { float inputData[]; };
layout(std430, binding = 1) readonly buffer Coordinates { vec2 coordinates[]; };
#ifdef CRACK
layout(std430, binding = 2) readonly buffer CrackHits { int crackHits[]; };
#endif
layout(std430, binding = 3) writeonly buffer OutputData { float outputData[]; };

uniform float u_resolution;
uniform float u_sliceStep;
uniform float u_sliceOffset;
uniform float u_left;
uniform float u_freqSpeed;
uniform float u_freqDelay;

#define IMAGE_HEIGHT (IMAGE_SIZE / IMAGE_WIDTH)

void main()
{
    int x = int(gl_GlobalInvocationID.x);
    int y = int(gl_GlobalInvocationID.y);
    int slice = int(gl_GlobalInvocationID.z);

    if (y == 0)
    {
        return;
    }

    float posX = u_resolution * float(x) + u_left;
    float posY = float(slice) * u_sliceStep - u_sliceOffset;
    float posZ = u_resolution * float(y);
    float z = posZ * posZ;

    float sumRe = 0.0;
    float sumIm = 0.0;

    for (int i = 0; i < SENSOR_COUNT; i++)
    {
        vec2 sensor1 = coordinates[i];
        float x1 = sensor1.x - posX;
        float y1 = sensor1.y - posY;
        x1 *= x1;
        y1 *= y1;
        float r1 = sqrt(x1 + y1 + z);
        float p1 = sqrt(z / (x1 + 25.0 * y1 + z));

        for (int j = 0; j < SENSOR_COUNT; j++)
        {
            int pair = i * SENSOR_COUNT + j;
#ifdef CRACK
            if (crackHits[pair] == 0)
            {
                continue;
            }
#else
            if (i == j)
            {
                continue;
            }
#endif
            vec2 sensor2 = coordinates[j];
            float x2 = sensor2.x - posX;
            float y2 = sensor2.y - posY;
            x2 *= x2;
            y2 *= y2;
            float r2 = sqrt(x2 + y2 + z);
            float p2 = sqrt(z / (x2 + 25.0 * y2 + z));

            int index = int(roundEven((r2 + r1) * u_freqSpeed + u_freqDelay)) - 1;
            if (index >= 0 && index < VECTOR_LENGTH)
            {
                int pos = pair * VECTOR_LENGTH + index;
                float weight = p1 * p2;
                sumRe += inputData[2 * pos] * weight;
                sumIm += inputData[2 * pos + 1] * weight;
            }
        }
    }

    sumRe /= float(VECTOR_COUNT);
    sumIm /= float(VECTOR_COUNT);

    float level = sqrt(sumRe * sumRe + sumIm * sumIm) * SAFT_SCALE;
    if (level > OUTPUT_LEVEL)
    {
        level = OUTPUT_LEVEL;
    }

    outputData[slice * IMAGE_SIZE + y * IMAGE_WIDTH + x] = level;
}
