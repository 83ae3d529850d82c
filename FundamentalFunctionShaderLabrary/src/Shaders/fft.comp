// One radix-2 pass of a Stockham FFT over COUNT transforms of LENGTH complex samples (vec2),
// one invocation per butterfly (x) and transform (y). u_span is the butterfly span of this pass
// (1, 2, 4, ... LENGTH / 2); u_sign is -1 for the forward and +1 for the inverse transform.
// After all passes the output is in natural order; the inverse is not scaled.

layout(std430, binding = 0) readonly buffer InputData { vec2 inputData[]; };
layout(std430, binding = 1) writeonly buffer OutputData { vec2 outputData[]; };

uniform int u_span;
uniform float u_sign;

const float PI = 3.14159265358979323846;

void main()
{
    int j = int(gl_GlobalInvocationID.x);
    int offset = int(gl_GlobalInvocationID.y) * LENGTH;

    int k = j & (u_span - 1);
    float angle = u_sign * PI * float(k) / float(u_span);
    vec2 twiddle = vec2(cos(angle), sin(angle));

    vec2 v0 = inputData[offset + j];
    vec2 v1 = inputData[offset + j + LENGTH / 2];
    v1 = vec2(v1.x * twiddle.x - v1.y * twiddle.y, v1.x * twiddle.y + v1.y * twiddle.x);

    int index = ((j - k) << 1) + k;
    outputData[offset + index] = v0 + v1;
    outputData[offset + index + u_span] = v0 - v1;
}
