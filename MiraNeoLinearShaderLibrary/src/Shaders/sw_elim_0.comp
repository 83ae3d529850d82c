// Mean vector S(base) over all pairs of one sensor spacing (base = y + 1).
// Twin of WaveEliminationMath.PrepareForSurfaceWave in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) readonly buffer Data { float data[]; };
layout(std430, binding = 1) writeonly buffer S { float s[]; };

void main()
{
    int j = int(gl_GlobalInvocationID.x);
    int i = int(gl_GlobalInvocationID.y);

    int count = SENSOR_COUNT - 1 - i;
    float sum = 0.0;
    for (int k = 0; k < count; k++)
    {
        sum += data[(ASCAN_OFFSET[k] + i) * VECTOR_LENGTH + j];
    }

    s[i * VECTOR_LENGTH + j] = sum / float(count);
}
