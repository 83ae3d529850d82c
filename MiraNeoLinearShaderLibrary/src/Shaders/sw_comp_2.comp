// Speed between base 1 and base i + 1 (one work group per i): i sensor steps over the extra
// samples of its peak.

layout(std430, binding = 0) readonly buffer N { int n[]; };
layout(std430, binding = 1) writeonly buffer V { float v[]; };

void main()
{
    int i = int(gl_WorkGroupID.x) + 1;
    v[i - 1] = float(i) * SENSOR_STEP / float(n[i] - n[0]);
}
