/*
 * Raycast volume that loads its shaders from the embedded resources of the running assembly: a
 * shared vertex shader and a fragment shader chosen by the raycast mode. It also sends Threshold
 * to the program as val_threshold, after the uniforms set by the base class.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Reflection;

namespace VolumeDataSimpleRenderer3D
{
    public class ErsatzRaycastVolume : RaycastVolume
	{
		public ErsatzRaycastVolume(ColorImage image, VolumeRaycastMode mode, BoundingBox bb)
			: 
			base(image, mode, bb)
		{
		}

        protected override void AttachShaders(ShaderProgram program)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            var vert = new Shader(ShaderType.VertexShader);
            vert.LoadFromResources(currentAssembly, "volume_raycast.vs");
            program.AttachShader(vert);

            // Load the fragment shader, depending on the mode
            var frag = new Shader(ShaderType.FragmentShader);
            // For any mode other than MIP and TextureMapping, no source is loaded into the
            // fragment shader before it is attached.
            switch (_mode)
            {
                case VolumeRaycastMode.MIP:
                    frag.LoadFromResources(currentAssembly, "volume_raycast_mip_ersatz.fs");
                    break;
                case VolumeRaycastMode.TextureMapping:
                    frag.LoadFromResources(currentAssembly, "volume_raycast_texture_ersatz.fs");
                    break;
            }
            program.AttachShader(frag);
        }

        protected override void UpdateUniforms(ShaderProgram program)
        {
			base.UpdateUniforms(program);
			if (program == null)
				return;

			// Set after the base uniforms, under the name val_threshold.
			program.SetUniform("val_threshold", Threshold);
		}
    }
}
