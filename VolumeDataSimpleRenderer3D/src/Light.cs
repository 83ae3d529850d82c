using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
	/// <summary>
	/// This class is used to emit a light
	/// </summary>
	public static class Light
	{
		/// <summary>
		/// Sets up a point light so that the main volume data can be seen as a 3D object.
		/// </summary>
		public static void Apply()
		{
			// The light is placed under an identity modelview, so the position is given in eye
			// coordinates, at the camera.
			GL.Enable(EnableCap.Lighting);
			GL.MatrixMode(MatrixMode.Modelview);
			// The caller's modelview is saved and restored afterwards, so this has no effect on
			// the scene transform.
			GL.PushMatrix(); // Save current ModelView
			GL.LoadIdentity();

			// w=1 makes this a point light at the eye, not a directional light.
			GL.Light(LightName.Light0, LightParameter.Position, new float[] { 0.0f, 0.0f, 0.0f, 1.0f });
			GL.Light(LightName.Light0, LightParameter.Ambient, new float[] { 1.0f, 1.0f, 1.0f, 1.0f });
			GL.Light(LightName.Light0, LightParameter.Diffuse, new float[] { 1.0f, 1.0f, 1.0f, 1.0f });
			GL.Light(LightName.Light0, LightParameter.Specular, new float[] { 0f, 0f, 0f, 1.0f });
			// A cutoff of 180 turns off the spotlight cone, so the light shines in every
			// direction.
			GL.Light(LightName.Light0, LightParameter.SpotCutoff, 180.0f);
			GL.Light(LightName.Light0, LightParameter.SpotExponent, 1.0f);
			// With the linear term and the default quadratic term at 0, only the constant term of 1
			// is left, so the light does not fade with distance.
			GL.Light(LightName.Light0, LightParameter.ConstantAttenuation, (float)1);
			GL.Light(LightName.Light0, LightParameter.LinearAttenuation, (float)0);

			GL.PopMatrix();
		}
	}
}
