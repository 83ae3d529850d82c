/*
 * Wraps one OpenGL shader object. The constructor creates it and LoadFromResources reads the
 * source from an embedded resource, prepends any included files, uploads the result and compiles
 * it. A failed compile throws an exception carrying the driver's info log, and Dispose deletes the
 * object.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VolumeDataSimpleRenderer3D
{
    public class Shader : IDisposable
    {
        public int ID { get; }
        public Shader(ShaderType type)
        {
            ID = GL.CreateShader(type);
        }

        public void Dispose()
        {
            if (ID > 0)
            {
                GL.DeleteShader(ID);
            }
        }

        public void LoadFromResources(Assembly assembly, string fileName)
        {
            string source = Read(assembly, fileName);
            string code = ParseShaderCode(source, assembly);
            GL.ShaderSource(ID, code);
            Compile();
        }

        protected string ParseShaderCode(string source, Assembly assembly = null)
        {
            // Splits on any of the three line-ending styles so resources saved on any platform
            // parse alike.
            var lines = Regex.Split(source, "\r\n|\r|\n").ToList();

            var includefiles = new List<string>();
            for (int i = 0; i < lines.Count; ++i)
            {
                var line = lines[i];
                // Include lines are removed from the source, and their files are placed ahead of
                // all remaining code in order of appearance, not where each directive stood.
                // Included text is not scanned for further includes.
                if (line.Trim().StartsWith("#include"))
                {
                    // The file name is the text after the first space with quotes removed, so
                    // #include "light" reads the resource ending in light.
                    var toks = line.Trim().Split(' ');
                    if (toks.Length > 1)
                    {
                        includefiles.Add(toks[1].Replace("\"", "").Replace("'", ""));
                        lines.RemoveAt(i);
                        // Steps back so the line that moved into this slot is checked too.
                        --i;
                    }
                }
            }

            string includesPart = string.Empty;
            if (includefiles.Count > 0)
            {
                foreach (var file in includefiles)
                {
                    string includedPart = Read(assembly, file);
                    includesPart += includedPart + Environment.NewLine;
                }
            }

            string mainPart = string.Join(Environment.NewLine, lines);
            string code = includesPart + mainPart;
            return code;
        }

        protected void Compile()
        {
            GL.CompileShader(ID);

            string info;
            GL.GetShaderInfoLog(ID, out info);
            int compilationResult;
            GL.GetShader(ID, ShaderParameter.CompileStatus, out compilationResult);
            // A status of 1 is GL_TRUE; anything else throws with the info log.
            if (compilationResult != 1)
            {
                throw new Exception(info);
            }
        }

        private static string Read(Assembly assembly, string fileName)
        {
            // Single throws unless exactly one resource name ends with fileName.
            using (Stream data = assembly.GetManifestResourceStream(assembly.GetManifestResourceNames().Single(str => str.EndsWith(fileName))))
            using (StreamReader reader = new StreamReader(data))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
