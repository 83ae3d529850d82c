#version 130
// Shared by the raycast fragment shaders: the ray through this pixel clipped to the gated box,
// and the volume value (0..1) at a world position.
in vec4 v_clip;

uniform sampler3D volume_tex;
uniform sampler1D trfunc_tex;
uniform vec3 volume_min;
uniform vec3 volume_size;
uniform vec3 gate_min;
uniform vec3 gate_max;
uniform vec3 dims;
uniform float gain;
uniform float opacity;

// The voxel value is stored over the red, green and blue bytes (high to low).
float sample_value(vec3 p)
{
    vec3 rel = (p - volume_min) / volume_size;
    vec3 tc = (rel * (dims - 1.0) + 0.5) / dims;
    vec4 t = texture(volume_tex, tc);
    return (t.r * 16711680.0 + t.g * 65280.0 + t.b * 255.0) / 65535.0;
}

vec4 transfer(float value)
{
    return texture(trfunc_tex, clamp(value, 0.0, 1.0));
}

// Entry point, step vector and number of steps of the ray inside the gated box; false when the
// ray misses it.
bool cast_ray(out vec3 start, out vec3 step, out int steps)
{
    vec2 ndc = v_clip.xy / v_clip.w;
    vec4 n = gl_ModelViewProjectionMatrixInverse * vec4(ndc, -1.0, 1.0);
    vec4 f = gl_ModelViewProjectionMatrixInverse * vec4(ndc, 1.0, 1.0);
    vec3 near = n.xyz / n.w;
    vec3 dir = f.xyz / f.w - near;

    vec3 inv = 1.0 / dir;
    vec3 t0 = (gate_min - near) * inv;
    vec3 t1 = (gate_max - near) * inv;
    vec3 tmin = min(t0, t1);
    vec3 tmax = max(t0, t1);
    float tin = max(max(max(tmin.x, tmin.y), tmin.z), 0.0);
    float tout = min(min(tmax.x, tmax.y), tmax.z);
    if (tin >= tout)
        return false;

    start = near + dir * tin;
    vec3 span = dir * (tout - tin);
    // About two samples per voxel along the ray.
    steps = int(clamp(length(span / volume_size * dims) * 2.0, 1.0, 1024.0));
    step = span / float(steps);
    start += step * 0.5;
    return true;
}
