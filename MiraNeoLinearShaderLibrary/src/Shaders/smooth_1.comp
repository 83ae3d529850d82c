// Row pass of the box smoothing: running sums of 2 * u_halfSize + 1 samples of each row (one
// invocation per row). Twin of SmoothMath.ApplyConvOdd in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) readonly buffer Data { float data[]; };
layout(std430, binding = 1) writeonly buffer Sums { float sums[]; };

uniform int u_halfSize;

void main()
{
    int tk = int(gl_GlobalInvocationID.x) * DATA_WIDTH;
    int v1 = u_halfSize;

    float s = 0.0;
    for (int x = 0; x < v1 + 1; x++)
    {
        s += data[tk + x];
    }
    sums[tk] = s;
    for (int x = 1; x < v1 + 1; x++)
    {
        s += data[tk + x + v1];
        sums[tk + x] = s;
    }
    for (int x = v1 + 1; x < DATA_WIDTH - v1; x++)
    {
        s = s - data[tk + x - v1 - 1] + data[tk + x + v1];
        sums[tk + x] = s;
    }
    for (int x = DATA_WIDTH - v1; x < DATA_WIDTH; x++)
    {
        s = s - data[tk + x - v1 - 1];
        sums[tk + x] = s;
    }
}
