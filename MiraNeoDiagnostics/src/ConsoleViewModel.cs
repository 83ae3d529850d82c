/*
 * Holds the console's lines in an observable collection that starts with a single banner line.
 * OutputEntity pairs each line's text with the brush used to draw it.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Media;
using WPFShared;

namespace MiraNeoDiagnostics
{
    internal class ConsoleViewModel : ViewModelBase
    {
        public ConsoleViewModel() : base()
        {
            ConsoleOutput = new ObservableCollection<OutputEntity>()
            {
              new OutputEntity("MIRA NEO console...")
            };
        }

        private ObservableCollection<OutputEntity> _consoleOutput;

        public ObservableCollection<OutputEntity> ConsoleOutput
        {
            get
            {
                return _consoleOutput;
            }
            set
            {
                _consoleOutput = value;
                // This registers _consoleLock with WPF so bound views can read the collection
                // while other threads add to it. The lock field is initialised before the
                // constructor body runs, so it is already set here.
                BindingOperations.EnableCollectionSynchronization(ConsoleOutput, _consoleLock);
            }
        }

        private readonly object _consoleLock = new object();

        public void AddEntryToConsoleOutput(OutputEntity entry)
        {
            // Adds must take the same lock that was registered with WPF.
            lock (_consoleLock)
            {
                ConsoleOutput.Add(entry);
            }
        }
    }

    internal class OutputEntity
    {
        public OutputEntity(string text, Brush brush = null)
        {
            Text = text;
            // A null brush falls back to white.
            Brush = brush ?? Brushes.White;
        }

        public string Text { get; set; }

        public Brush Brush { get; set; }
    }
}
