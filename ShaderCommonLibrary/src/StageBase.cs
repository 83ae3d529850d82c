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
        private const int GROUP_SIZE_2D = 64;

        protected int _maxInvocations = GROUP_SIZE_1D;

        public virtual void Init()
        {
            _maxInvocations = GL.GetInteger((GetPName)All.MaxComputeWorkGroupInvocations);
        }

        /// <summary>
        /// The group size is the largest divisor of the length within the limit, so the groups
        /// cover the task exactly and no invocation falls outside it.
        /// </summary>
        protected void CalculateWorkGroup(ProcessingWorkGroup1D pwg)
        {
            pwg.Size = LargestDivisor(pwg.Length, Math.Min(GROUP_SIZE_1D, _maxInvocations));
            pwg.Count = pwg.Length / pwg.Size;
        }

        protected void CalculateWorkGroup(ProcessingWorkGroup2D pwg)
        {
            pwg.SizeX = LargestDivisor(pwg.LengthX, GROUP_SIZE_2D);
            pwg.SizeY = LargestDivisor(pwg.LengthY, Math.Min(GROUP_SIZE_2D, _maxInvocations) / pwg.SizeX);
            pwg.CountX = pwg.LengthX / pwg.SizeX;
            pwg.CountY = pwg.LengthY / pwg.SizeY;
        }

        private static int LargestDivisor(int length, int limit)
        {
            for (int size = Math.Min(length, limit); size > 1; size--)
            {
                if (length % size == 0)
                {
                    return size;
                }
            }

            return 1;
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
