using System;
using OpenTK.Graphics.OpenGL;

namespace ShaderCommonLibrary
{
    /// <summary>
    /// A linked GL program of one compute shader. The source handed to Create holds the stage's
    /// #define header and the shader body; the version line and the work group layout are put in
    /// front of it here.
    /// </summary>
    public class ComputeShaderProgram : IDisposable
    {
        private int _program;

        protected ComputeShaderProgram(int program)
        {
            _program = program;
        }

        /// <summary>
        /// Compiles and links the source with the local work group size sizeX * sizeY * sizeZ.
        /// A compile or link failure throws with the GL info log.
        /// </summary>
        public static ComputeShaderProgram Create(string source, int sizeX, int sizeY, int sizeZ)
        {
            string text = "#version 430\n";
            text += $"layout(local_size_x = {sizeX}, local_size_y = {sizeY}, local_size_z = {sizeZ}) in;\n";
            text += source;

            int shader = GL.CreateShader(ShaderType.ComputeShader);
            GL.ShaderSource(shader, text);
            GL.CompileShader(shader);

            GL.GetShader(shader, ShaderParameter.CompileStatus, out int compiled);
            if (compiled != 1)
            {
                string log = GL.GetShaderInfoLog(shader);
                GL.DeleteShader(shader);
                throw new Exception("Compute shader compilation failed: " + log);
            }

            int program = GL.CreateProgram();
            GL.AttachShader(program, shader);
            GL.LinkProgram(program);
            GL.DetachShader(program, shader);
            GL.DeleteShader(shader);

            GL.GetProgram(program, GetProgramParameterName.LinkStatus, out int linked);
            if (linked != 1)
            {
                string log = GL.GetProgramInfoLog(program);
                GL.DeleteProgram(program);
                throw new Exception("Compute program link failed: " + log);
            }

            return new ComputeShaderProgram(program);
        }

        public void Enable()
        {
            GL.UseProgram(_program);
        }

        public void Disable()
        {
            GL.UseProgram(0);
        }

        /// <summary>
        /// Sets a uniform of the enabled program; a name the shader does not use is ignored.
        /// </summary>
        public void SetUniform(string name, float value)
        {
            GL.Uniform1(GL.GetUniformLocation(_program, name), value);
        }

        public void SetUniform(string name, int value)
        {
            GL.Uniform1(GL.GetUniformLocation(_program, name), value);
        }

        public void Dispose()
        {
            if (_program != 0)
            {
                GL.DeleteProgram(_program);
                _program = 0;
            }
        }
    }
}
