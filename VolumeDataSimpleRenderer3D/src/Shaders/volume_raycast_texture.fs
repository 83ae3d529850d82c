#include "volume_raycast_common.glsl"
// Texture mapping: the colours of all samples on the ray, blended front to back, each weighted
// by its value and the opacity.
out vec4 frag_color;

void main()
{
    vec3 p, step;
    int steps;
    if (!cast_ray(p, step, steps))
        discard;

    vec4 acc = vec4(0.0);
    for (int i = 0; i < steps && acc.a < 0.99; i++)
    {
        float value = sample_value(p);
        float a = value * opacity;
        acc.rgb += (1.0 - acc.a) * a * transfer(value).rgb;
        acc.a += (1.0 - acc.a) * a;
        p += step;
    }
    if (acc.a <= 0.0)
        discard;

    frag_color = vec4(acc.rgb / acc.a, acc.a);
}
