// Removes the offset of each vector (speed estimation, no overflow analysis).
// Twin of PreparationMath.Process(input, output) in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) readonly buffer InputData { float inputData[]; };
layout(std430, binding = 1) readonly buffer SumData { float sumData[]; };
layout(std430, binding = 2) writeonly buffer OutputData { float outputData[]; };

void main()
{
    uint pos = gl_GlobalInvocationID.y * VECTOR_LENGTH + gl_GlobalInvocationID.x;
    outputData[pos] = inputData[pos] - sumData[gl_GlobalInvocationID.y];
}
