/*
 * Post-processes reconstructed images in place on the GPU with a compute shader, using one
 * invocation per 2x2 or 4x4 pixel block depending on the subclass. The base class copies the image
 * width, height and count at construction and performs the dispatch; each subclass's Init builds
 * its work grid and compiles its shader with the image size prepended as macros. Init must run
 * before Process, since the program and work grid are only created there.
 */
using OpenTK.Graphics.OpenGL;
using System.Reflection;
using ShaderCommonLibrary;

namespace MiraNeoMatrixShaderLibrary.Stages
{
    /// <summary>
    /// Этап обработки - интерполяция изображения
    /// </summary>
    public abstract class InterpolationBaseStage : StageBase
    {
        protected MiraNeoMatrixConstants _constants;
        /// <summary>
        /// Copied once from the settings, so a later change of image size is not seen; a new stage
        /// instance is needed for it.
        /// </summary>
        protected int _ImageWidth;
        protected int _ImageHeight;
        protected int _ImageCount;

        protected ComputeShaderProgram _program;
        protected ProcessingWorkGroup2D _pwg;


        public InterpolationBaseStage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings)
        {
            _constants = constants;
            _ImageWidth = settings.ImageWidth;
            _ImageHeight = settings.ImageHeight;
            _ImageCount = settings.ImageCount;
        }

        /// <summary>
        /// Reads and writes the same buffer at binding 0; the third dispatch dimension is the image
        /// count, so each image gets its own layer of work groups, and the memory barrier makes the
        /// writes visible to later shader storage reads.
        /// </summary>
        public void Process(StorageBufferObject dataBuffer)
        {
            // Активация программы (в линейном порядке)
            _program.Enable();
            // Связывание ключевых буферов
            dataBuffer.EnableBinding(0);
            // Вызов шейдера
            GL.DispatchCompute(_pwg.CountX, _pwg.CountY, _ImageCount);
            // Синхронизация
            GL.MemoryBarrier(MemoryBarrierFlags.ShaderStorageBarrierBit);
            // Деактивация программы
            _program.Disable();
        }

        /// <summary>
        /// Освобождение всех ресурсов
        /// </summary>
        public void Dispose()
        {
            // Releases only the shader program; the data buffer passed to Process belongs to the
            // caller.
            _program?.Dispose();
        }
    }

    /// <summary>
    /// Этап обработки - интерполяция изображения с шагом 2
    /// </summary>
    public class Interpolation2Stage : InterpolationBaseStage
    {
        public Interpolation2Stage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings) :
            base(constants, settings)
        { }

        /// <summary>
        /// Инициализация шейдерной программы
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Создание параметров вычислений
            _pwg = new ProcessingWorkGroup2D((_ImageWidth + 1) / 2, (_ImageHeight + 1) / 2);
            // The grid is half the image size rounded up, one invocation per 2x2 block: a 101x64
            // image gives 51x32.
            CalculateWorkGroup(_pwg);

            // Сборка параметров и исходного кода
            Assembly assembly = Assembly.GetExecutingAssembly();
            string source = "";
            // These macros precede the shader text, so the shader gets the image dimensions as
            // compile-time constants; IMAGE_SIZE is the pixel count of one image, e.g. 256*256 =
            // 65536.
            source += $"#define IMAGE_WIDTH {_ImageWidth}\n";
            source += $"#define IMAGE_HEIGHT {_ImageHeight}\n";
            source += $"#define IMAGE_SIZE {_ImageWidth * _ImageHeight}\n";
            source += ShaderSource(assembly, "interp2.comp");

            // Создание программы
            _program?.Dispose();
            _program = ComputeShaderProgram.Create(source, _pwg.SizeX, _pwg.SizeY, 1);
        }
    }

    /// <summary>
    /// Этап обработки - интерполяция изображения с шагом 4
    /// </summary>
    public class Interpolation4Stage : InterpolationBaseStage
    {
        public Interpolation4Stage(MiraNeoMatrixConstants constants, IMatrixImageParameters settings) :
            base(constants, settings)
        { }

        /// <summary>
        /// Инициализация шейдерной программы
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Создание параметров вычислений
            _pwg = new ProcessingWorkGroup2D((_ImageWidth + 3) / 4, (_ImageHeight + 3) / 4);
            // Quarter size rounded up through the +3: a 101-pixel width gives (101+3)/4 = 26
            // blocks of four.
            CalculateWorkGroup(_pwg);

            // Сборка параметров и исходного кода
            Assembly assembly = Assembly.GetExecutingAssembly();
            string source = "";
            source += $"#define IMAGE_WIDTH {_ImageWidth}\n";
            source += $"#define IMAGE_HEIGHT {_ImageHeight}\n";
            source += $"#define IMAGE_SIZE {_ImageWidth * _ImageHeight}\n";
            source += ShaderSource(assembly, "interp4.comp");

            // Создание программы
            _program?.Dispose();
            _program = ComputeShaderProgram.Create(source, _pwg.SizeX, _pwg.SizeY, 1);
        }
    }
}
