/*
 * Plain holders for the four-component float arrays used to set up Light0 and the default material
 * in the scene window.
 */
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK
{
    public abstract class LightAndMaterialParameters
    {
        public float[] Ambient { get; set; }
        public float[] Diffuse { get; set; }
        public float[] Specular { get; set; }
    }

    public class LightParameters : LightAndMaterialParameters
    {
    }

    public class MaterialParameters : LightAndMaterialParameters
    {
        public float[] Shininess { get; set; }
    }
}
