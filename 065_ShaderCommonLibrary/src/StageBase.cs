using System;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenTK.Graphics.OpenGL;

namespace ShaderCommonLibrary
{
    /// <summary>
    /// Base of a processing stage: work group sizing from the limits of the current GL context
    /// and the shader sources embedded in the stage's assembly. Init runs on the thread that
    /// owns the context.
    /// </summary>
    public abstract class StageBase
    {
        private const int GROUP_SIZE_1D = 64;
        private const int GROUP_SIZE_2D = 8;

        protected int _maxInvocations = GROUP_SIZE_1D;

        public virtual void Init()
        {
            _maxInvocations = GL.GetInteger((GetPName)All.MaxComputeWorkGroupInvocations);
        }

        protected void CalculateWorkGroup(ProcessingWorkGroup1D pwg)
        {
            pwg.Size = Math.Max(1, Math.Min(Math.Min(pwg.Length, GROUP_SIZE_1D), _maxInvocations));
            pwg.Count = (pwg.Length + pwg.Size - 1) / pwg.Size;
        }

        protected void CalculateWorkGroup(ProcessingWorkGroup2D pwg)
        {
            pwg.SizeX = Math.Max(1, Math.Min(pwg.LengthX, GROUP_SIZE_2D));
            pwg.SizeY = Math.Max(1, Math.Min(pwg.LengthY, Math.Min(GROUP_SIZE_2D, _maxInvocations / pwg.SizeX)));
            pwg.CountX = (pwg.LengthX + pwg.SizeX - 1) / pwg.SizeX;
            pwg.CountY = (pwg.LengthY + pwg.SizeY - 1) / pwg.SizeY;
        }

        /// <summary>
        /// Text of the embedded resource whose name ends with name (e.g. "saft.comp").
        /// </summary>
        protected static string ShaderSource(Assembly assembly, string name)
        {
            string resource = assembly.GetManifestResourceNames().Single(str => str.EndsWith("." + name) || str == name);

            using (Stream stream = assembly.GetManifestResourceStream(resource))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
