#include "volume_raycast_common.glsl"
// Maximum intensity projection: the colour of the largest value on the ray.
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
        maxValue = max(maxValue, sample_value(p));
        p += step;
    }
    if (maxValue <= 0.0)
        discard;

    vec4 color = transfer(maxValue);
    frag_color = vec4(color.rgb, color.a * opacity);
}
