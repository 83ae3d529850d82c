// Column pass of the box smoothing: running sums of the row sums down each column (one
// invocation per column), scaled by u_factor. Twin of SmoothMath.ApplyConvOdd.

layout(std430, binding = 0) readonly buffer Sums { float sums[]; };
layout(std430, binding = 1) writeonly buffer Data { float data[]; };

uniform int u_halfSize;
uniform float u_factor;

void main()
{
    int x = int(gl_GlobalInvocationID.x);
    int v1 = u_halfSize;

    float s = 0.0;
    for (int y = 0; y < v1 + 1; y++)
    {
        s += sums[y * DATA_WIDTH + x];
    }
    data[x] = s * u_factor;
    for (int y = 1; y < v1 + 1; y++)
    {
        s += sums[(y + v1) * DATA_WIDTH + x];
        data[y * DATA_WIDTH + x] = s * u_factor;
    }
    for (int y = v1 + 1; y < DATA_HEIGHT - v1; y++)
    {
        s = s - sums[(y - v1 - 1) * DATA_WIDTH + x] + sums[(y + v1) * DATA_WIDTH + x];
        data[y * DATA_WIDTH + x] = s * u_factor;
    }
    for (int y = DATA_HEIGHT - v1; y < DATA_HEIGHT; y++)
    {
        s = s - sums[(y - v1 - 1) * DATA_WIDTH + x];
        data[y * DATA_WIDTH + x] = s * u_factor;
    }
}
