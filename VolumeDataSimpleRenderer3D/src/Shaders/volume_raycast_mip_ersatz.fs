#include "volume_raycast_common.glsl"
// Maximum intensity projection with the gain applied to every sample; rays whose largest value
// stays below the threshold leave the pixel empty.
uniform float val_threshold;
out vec4 frag_color;

void main()
{
    vec3 p, step;
    int steps;
    if (!cast_ray(p, step, steps))
        discard;

    float maxValue = 0.0;
    for (int i = 0; i < steps; i++)
    {
        maxValue = max(maxValue, min(sample_value(p) * gain, 1.0));
        p += step;
    }
    if (maxValue <= 0.0 || maxValue < val_threshold)
        discard;

    vec4 color = transfer(maxValue);
    frag_color = vec4(color.rgb, color.a * opacity);
}
