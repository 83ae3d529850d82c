#version 130
// Passes the clip position on, so the fragment shader can rebuild its ray through the volume.
out vec4 v_clip;

void main()
{
    gl_Position = gl_ModelViewProjectionMatrix * gl_Vertex;
    v_clip = gl_Position;
}
