// Mean of the first RANGE samples of each vector (its constant offset), one invocation a vector.
// Twin of PreparationMath.PrepareRawData in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) readonly buffer InputData { float inputData[]; };
layout(std430, binding = 1) writeonly buffer SumData { float sumData[]; };

void main()
{
    uint vector = gl_GlobalInvocationID.x;
    uint offset = vector * VECTOR_LENGTH;

    float sum = 0.0;
    for (int i = 0; i < RANGE; i++)
    {
        sum += inputData[offset + i];
    }

    sumData[vector] = sum / float(RANGE);
}
