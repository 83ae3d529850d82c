/*
 * Wraps an OpenGL program object and the shaders attached to it. Attached shaders are kept by
 * their GL ID until Link succeeds; Link then detaches them all and marks the program linked.
 * Enable links lazily before binding. Every uniform setter checks the linked flag and the uniform
 * location, and returns without error if either is missing. OpenGL applies uniforms to the program
 * in use, so Enable should run before the setters.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VolumeDataSimpleRenderer3D
{
    public class ShaderProgram : IDisposable
    {
        /// <summary>
        /// Program handle from GL.CreateProgram, deleted in Dispose.
        /// </summary>
        private readonly int _id;
        /// <summary>
        /// Attached shaders keyed by GL ID. A successful Link empties it, so Dispose disposes only
        /// shaders attached since the last link.
        /// </summary>
        private readonly Dictionary<int, Shader> _shaders = new Dictionary<int, Shader>();
        /// <summary>
        /// False until a link succeeds, and again after any attach or Dispose; every uniform setter
        /// checks it.
        /// </summary>
        private bool _isLinked;

        public ShaderProgram()
        {
            _id = GL.CreateProgram();
        }

        public void Dispose()
        {
            // Shaders already detached by Link are not in the dictionary, so their owner must
            // dispose them.
            foreach (var shader in _shaders)
            {
                shader.Value.Dispose();
            }

            if (_id > 0)
            {
                GL.DeleteProgram(_id);
            }

            _isLinked = false;
        }

        /// <summary>
        /// Attaching the same shader ID twice makes Dictionary.Add throw after GL.AttachShader has
        /// already run. Clearing the flag makes the next Enable relink.
        /// </summary>
        public void AttachShader(Shader shader)
        {
            GL.AttachShader(_id, shader.ID);
            _shaders.Add(shader.ID, shader);
            _isLinked = false;
        }

        public void DetachShader(Shader shader)
        {
            GL.DetachShader(_id, shader.ID);
            _shaders.Remove(shader.ID);
        }

        public void Link()
        {
            // With no attached shaders, Link does nothing and _isLinked keeps its value.
            if (_shaders.Count > 0)
            {
                GL.LinkProgram(_id);

                string info;
                GL.GetProgramInfoLog(_id, out info);
                int compilationResult;
                GL.GetProgram(_id, GetProgramParameterName.LinkStatus, out compilationResult);
                if (compilationResult != 1)
                {
                    throw new Exception(info);
                }

                // Because we already have all shaders compiled and linked into the current program,
                // we can detach them, as they are not needed anymore.
                foreach (var shader in _shaders.Values.ToList())
                {
                    DetachShader(shader);
                }

                _isLinked = true;
            }
        }

        public void Enable()
        {
            // Links on first use. The second check is needed because Link leaves the flag false
            // when no shaders are attached, and then no program is bound.
            if (!_isLinked)
            {
                Link();
            }
            if (_isLinked)
            {
                GL.UseProgram(_id);
            }
        }

        public void Disable()
        {
            // Binds program 0, which unbinds whatever program is current, not only this one.
            GL.UseProgram(0);
        }

        public int GetUniformLocation(string name)
        {
            // Returning -1 matches what OpenGL gives for an unknown or unused name, so callers
            // treat both cases alike.
            if (!_isLinked)
            {
                return -1;
            }
            return GL.GetUniformLocation(_id, name);
        }

        /// <summary>
        /// Like every overload here, this returns silently for an unlinked program or a name with
        /// no location, so a misspelt or unused uniform raises no error.
        /// </summary>
        public void SetUniform(string key, double value)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, (Double)value);
        }

        public void SetUniform(string key, float value)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, (Single)value);
        }

        public void SetUniform(string key, int value)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, (Int32)value);
        }

        public void SetUniform(string key, uint value)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, (UInt32)value);
        }

        public void SetUniform(string key, Vector2 value)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform2(location, value);
        }

        public void SetUniform(string key, Vector3 value)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform3(location, value);
        }

        public void SetUniform(string key, Vector4 value)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform4(location, value);
        }

        /// <summary>
        /// The transpose flag goes straight to OpenGL, and the local copy of the matrix is passed
        /// by reference.
        /// </summary>
        public void SetUniform(string key, Matrix3 value, bool transpose = false)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.UniformMatrix3(location, transpose, ref value);
        }

        public void SetUniform(string key, Matrix4 value, bool transpose = false)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.UniformMatrix4(location, transpose, ref value);
        }

        /// <summary>
        /// count is how many array elements to set, starting at the named uniform; values must hold
        /// at least that many.
        /// </summary>
        public void SetUniform(string key, int count, double[] values)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, count, values);
        }

        public void SetUniform(string key, int count, float[] values)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, count, values);
        }

        public void SetUniform(string key, int count, int[] values)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, count, values);
        }

        public void SetUniform(string key, int count, uint[] values)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            GL.Uniform1(location, count, values);
        }

        public void SetUniform(string key, int count, Vector2[] values)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            // Flattens the vectors into one array of floats, two per element, before uploading.
            // For example, count 3 gives 6 values laid out as x0,y0,x1,y1,x2,y2.
            float[] arr = new float[count * 2];

            // values must hold at least count vectors, or the indexing throws
            // IndexOutOfRangeException.
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    arr[2 * i + j] = values[i][j];
                }
            }

            // count here is the number of vec2 elements, not the number of floats.
            GL.Uniform2(location, count, arr);
        }

        public void SetUniform(string key, int count, Vector3[] values)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            // Three floats per vector, so count 2 fills 6 entries.
            float[] arr = new float[count * 3];

            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    arr[3 * i + j] = values[i][j];
                }
            }

            GL.Uniform3(location, count, arr);
        }

        public void SetUniform(string key, int count, Vector4[] values)
        {
            if (!_isLinked)
            {
                return;
            }
            int location = GetUniformLocation(key);
            if (location < 0)
            {
                return;
            }
            // Four floats per vector, so count 2 fills 8 entries.
            float[] arr = new float[count * 4];

            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    arr[4 * i + j] = values[i][j];
                }
            }

            GL.Uniform4(location, count, arr);
        }
    }
}
