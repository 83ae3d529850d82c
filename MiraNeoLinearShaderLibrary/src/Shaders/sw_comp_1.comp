// Sample number (from 1) of the largest positive value among the first TIME samples of each
// S row, 0 if none is positive (one work group per row).
// Twin of WaveEliminationMath.ComputeSurfaceWaveSpeed in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) readonly buffer S { float s[]; };
layout(std430, binding = 1) writeonly buffer N { int n[]; };

void main()
{
    uint row = gl_WorkGroupID.x;

    float x = 0.0;
    int peak = 0;
    for (int j = 0; j < TIME; j++)
    {
        float value = s[row * VECTOR_LENGTH + j];
        if (x < value)
        {
            x = value;
            peak = j + 1;
        }
    }

    n[row] = peak;
}
