// Scales the image for display. Twin of ScreenMath in MiraNeoMatrixCpuLibrary; the SAFT stage
// has already limited the values to the output level.

layout(std430, binding = 0) buffer Data { float data[]; };

void main()
{
    uint pos = gl_GlobalInvocationID.z * IMAGE_SIZE + gl_GlobalInvocationID.y * IMAGE_WIDTH + gl_GlobalInvocationID.x;
    data[pos] = data[pos] * VIEWER_SCALE;
}
