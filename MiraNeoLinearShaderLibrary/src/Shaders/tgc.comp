// Time gain: samples later than the delay (in us) are amplified by TGC dB per us.
// Twin of TgcMath in MiraNeoLinearCpuLibrary.

layout(std430, binding = 0) buffer Data { float data[]; };

uniform float u_sample2mus;
uniform float u_tgc;
uniform int u_tgcDelay;

void main()
{
    uint sample_ = gl_GlobalInvocationID.x;
    uint vector = gl_GlobalInvocationID.y;

    float time = float(sample_) * u_sample2mus - float(u_tgcDelay);
    if (time > 0.0)
    {
        float gain = pow(10.0, u_tgc * time / 20.0);
        uint pos = vector * VECTOR_LENGTH + sample_;
        data[2 * pos] *= gain;
        data[2 * pos + 1] *= gain;
    }
}
