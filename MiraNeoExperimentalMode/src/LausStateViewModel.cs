/*
 * Holds the display state for one measurement view: a busy flag that turns the background red,
 * offset, length, amplitude and time texts, eleven axis labels spread evenly across a range, an
 * image and a gain value. SetScaleRange fills the axis labels from an offset and a length and
 * raises their change notifications itself. Assigning ValueGain raises GainChangedEvent so a
 * subscriber can react to the new gain.
 */
using System;
using System.Windows.Media;
using System.Windows.Input;

using DataManagement;
using ControlAdornerLayer;
using MiraNeoGuiBasic;
using MiraNeoParameters;
using WPFShared;
using MiraNeoExperimentalMode;

namespace MiraNeoExperimentalMode
{
	public class LausStateViewModel : ViewModelBase
	{
		public event Action GainChangedEvent;
		
		public ICommand CommandApply { get; set; }
		public ICommand CommandExit { get; set; }
		
		public Brush ColorBack { get; set; } = Brushes.Transparent;
		
		/// <summary>
		/// Write-only: setting it only recolours ColorBack, so it must raise the ColorBack
		/// notification by hand because ColorBack is a plain auto-property.
		/// </summary>
		public bool Busy
		{
			set
			{
				ColorBack = value ? Brushes.Red : Brushes.Transparent;
				OnPropertyChanged("ColorBack");
			}
		}
		
		
		protected string _LabelPosition;
		public string LabelPosition
		{
			get => _LabelPosition;
			set => Set(ref _LabelPosition , value , nameof(LabelPosition));
		}
		
		protected string _TextOffset = "0";
		public string TextOffset
		{
			get => _TextOffset;
			set => Set(ref _TextOffset , value , nameof(TextOffset));
		}
		
		public string _TextLength = "2000";
		public string TextLength
		{
			get => _TextLength;
			set => Set(ref _TextLength , value , nameof(TextLength));
		}
		
		protected string _TextAmplitude = "---";
		public string TextAmplitude
		{
			get => _TextAmplitude;
			set => Set(ref _TextAmplitude , value , nameof(TextAmplitude));
		}
		
		protected string _TextTime = "---";
		public string TextTime
		{
			get => _TextTime;
			set => Set(ref _TextTime , value , nameof(TextTime));
		}
		
		/// <summary>
		/// The Scale properties raise no notification of their own; assigning one directly will not
		/// refresh a binding, which is why SetScaleRange notifies all eleven after setting them.
		/// </summary>
		public string Scale0 { get; set; } = "0";
		
		public string Scale1 { get; set; } = "1";
		
		public string Scale2 { get; set; } = "2";
		
		public string Scale3 { get; set; } = "3";
		
		public string Scale4 { get; set; } = "4";
		
		public string Scale5 { get; set; } = "5";
		
		public string Scale6 { get; set; } = "6";
		
		public string Scale7 { get; set; } = "7";
		
		public string Scale8 { get; set; } = "8";
		
		public string Scale9 { get; set; } = "9";
		
		public string Scale10 { get; set; } = "10";
		
		/// <summary>
		/// Multiplication happens before integer division, so each tick is rounded on its own
		/// rather than adding up rounding errors. For example, offset 0 and length 15 give 0, 1, 3,
		/// 4, 6, 7, 9, 10, 12, 13, 15; offset 0 and length 2000 give steps of 200 up to 2000.
		/// </summary>
		public void SetScaleRange(int offset , int length)
		{
			Scale0 = offset.ToString();
			Scale1 = (offset + length / 10).ToString();
			Scale2 = (offset + 2 * length / 10).ToString();
			Scale3 = (offset + 3 * length / 10).ToString();
			Scale4 = (offset + 4 * length / 10).ToString();
			Scale5 = (offset + 5 * length / 10).ToString();
			Scale6 = (offset + 6 * length / 10).ToString();
			Scale7 = (offset + 7 * length / 10).ToString();
			Scale8 = (offset + 8 * length / 10).ToString();
			Scale9 = (offset + 9 * length / 10).ToString();
			Scale10 = (offset + length).ToString();
			
			OnPropertyChanged("Scale0");
			OnPropertyChanged("Scale1");
			OnPropertyChanged("Scale2");
			OnPropertyChanged("Scale3");
			OnPropertyChanged("Scale4");
			OnPropertyChanged("Scale5");
			OnPropertyChanged("Scale6");
			OnPropertyChanged("Scale7");
			OnPropertyChanged("Scale8");
			OnPropertyChanged("Scale9");
			OnPropertyChanged("Scale10");
		}

		
		protected ImageSource _ImageView;
		public ImageSource ImageView
		{
			get
			{
				return _ImageView;
			}
			set
			{
				Set(ref _ImageView, value, nameof(ImageView));
			}
		}
		
		protected int _ValueGain;
		public int ValueGain
		{
			get
			{
				return _ValueGain;
			}
			set
			{
				Set(ref _ValueGain, value, "ValueGain");
				// Runs on every assignment, even when the new value equals the old one, because
				// the result of Set is not checked.
				GainChangedEvent?.Invoke();
			}
		}
	}
}
