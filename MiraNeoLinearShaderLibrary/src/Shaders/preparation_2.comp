// Removes the offset of each vector and marks saturated runs: six equal samples at INPUT_LEVEL
// or at -(INPUT_LEVEL + 1). Element 0 of the overflow buffer counts the runs, element 1 + i
// flags sample i. Twin of PreparationMath in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) readonly buffer InputData { float inputData[]; };
layout(std430, binding = 1) readonly buffer SumData { float sumData[]; };
layout(std430, binding = 2) writeonly buffer OutputData { float outputData[]; };
layout(std430, binding = 3) buffer OverflowData { int overflowCount; int overflowFlags[]; };

void main()
{
    uint sample_ = gl_GlobalInvocationID.x;
    uint vector = gl_GlobalInvocationID.y;
    uint pos = vector * VECTOR_LENGTH + sample_;

    float value = inputData[pos];
    outputData[pos] = value - sumData[vector];

    if (sample_ < VECTOR_LENGTH - 5 &&
        (value == float(-(INPUT_LEVEL + 1)) || value == float(INPUT_LEVEL)) &&
        value == inputData[pos + 1] && value == inputData[pos + 2] && value == inputData[pos + 3] &&
        value == inputData[pos + 4] && value == inputData[pos + 5])
    {
        atomicAdd(overflowCount, 1);
        for (uint i = 0; i < 6; i++)
        {
            overflowFlags[pos + i] = 1;
        }
    }
}
