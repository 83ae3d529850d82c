/*
 * Combines two channels of energy samples into one normalized trace. Process splits each channel
 * into blocks of _vectorLength samples. When both channels hold exactly 28 or 120 blocks, it
 * averages selected blocks into a reference and cross-correlates every block with it through the
 * shared FFTHandler. It then averages the two channels' shifted correlations and scales them to
 * ±2046. Saturated runs are recorded first and written back over the scaled result, and any other
 * block count falls back to a plain sample average. Initialize must run before a correlated
 * Process call.
 */
using System;
using System.Linq;
using static System.Exception;

using CommunicationShared;
using FundamentalFunctionShaderLabrary.FFT;
using ShaderCommonLibrary;

namespace MiraNeoEnergyBoostongProcessing {
	public class EnergyBoostingProcessing : IEnergyBoostingProcessing, IDisposable {
		#region delc. class menber

		/// <summary>
		/// CreateOvfMap treats this value and -2048 as saturation codes, and Normalize's ±2046
		/// output never reaches either one, so written-back markers stay distinct.
		/// </summary>
		protected const int INPUT_DATA_LEVEL = 2047;    // 入力データの最大値

		/// <summary>
		/// Created by Initialize; null before that and after Dispose.
		/// </summary>
		protected FFTHandler _fft = null;				// FFTHandler
		protected int _vectorLength = 4096;				// (FFT -> ac) FFTにかけるデータ列長
		/// <summary>
		/// With 28 or 120 blocks per channel a correlation table is chosen; any other count goes to
		/// Otherwise.
		/// </summary>
		protected int _vectorCount_8x4 = 28;			// データの束の数(8通過点 & 4慮波器)
		protected int _vectorCount_16x4 = 120;          // データの束の数(16通過点 & 4慮波器)

		// なんか分からんが8通過点と16通過点でブロックの順番が異なる・・・(PMT&TOF基板的に見ると
		// 信じられない構造)
		
		protected int[] _BI_8x4 = new int[] {
			0, 7, 13, 18, 22, 25, 27
		};

		/// <summary>
		/// Holds 15 block indices whose gaps shrink from 15 to 2, while _BI_8x4 holds 7 with gaps 7
		/// down to 2. Every index is below its block count, so CreateCorrelationSequence reads only
		/// full blocks.
		/// </summary>
		protected int[] _BI_16x4 = new int[] {
			0, 15, 29, 42, 54, 65, 75, 84, 92, 99,
			105, 110, 114, 117, 119
		};

		/// <summary>
		/// The default 60 equals SetADCFrequency(1000000). The correlation window in Process stays
		/// inside the 2N-1 lag array only for values from 1 to _vectorLength.
		/// </summary>
		protected int _shift = 60;						// step1でサンプルずらす量

		#endregion

		#region constructor

		/// <summary>
		/// No FFT is created here; Initialize does that.
		/// </summary>
		public EnergyBoostingProcessing() {
		}
		#endregion

		#region interface implement

		public void Dispose() {
			// Repeated calls do nothing further, because DisposeFFT nulls the handler.
			DisposeFFT();
		}

		public void Initialize() {
			InitFFT();
		}

		protected void InitFFT() {
			// The transform length is twice the block length to hold the zero padding used by
			// ApplyCrossCorrelation.
			this._fft = new FFTHandler(1, 2 * _vectorLength);
			this._fft.Init();
		}

		protected void DisposeFFT() {
			this._fft?.Dispose();
			this._fft = null;
		}

		public void SetVectorLength(int vectorLength) {
			// An unchanged length keeps the existing handler; any other length replaces it.
			if (_vectorLength == vectorLength)
				return;

			this._vectorLength = vectorLength;

			DisposeFFT();
			InitFFT();
		}

		public void SetADCFrequency(int adcFrequency_Hz) {
			// This gives 60 samples per MHz: 1 MHz yields 60 and 10 MHz yields 600, with integer
			// division truncating.
			_shift = 60 * adcFrequency_Hz / 1000000;
		}

		public short[] Process(short[] dataA, short[] dataB) {
			int blockCountA = dataA.Length / _vectorLength;
			int blockCountB = dataB.Length / _vectorLength;

			int vectorCount = 0;
			int[] BI = null;

			// Both channels need the same block count, and a trailing partial block does not
			// count.
			if(blockCountA == _vectorCount_8x4 && blockCountB == _vectorCount_8x4) {
				vectorCount = _vectorCount_8x4;
				BI = _BI_8x4;
			} else if(blockCountA == _vectorCount_16x4 && blockCountB == _vectorCount_16x4) {
				vectorCount = _vectorCount_16x4;
				BI = _BI_16x4;
			} else {
				return Otherwise(dataA, dataB);
			}

			short[] ovfA = CreateOvfMap(dataA);
			short[] ovfB = CreateOvfMap(dataB);
			short[] ovf = MergeOvfMap(ovfA, ovfB);

			float[] refA = CreateCorrelationSequence(dataA, BI);
			float[] refB = CreateCorrelationSequence(dataB, BI);

			float[] result = new float[vectorCount * _vectorLength];
			
			for(int block = 0; block < vectorCount; block++) {
				float[] xA = ComputeCrossCorrelation(dataA, refA, block);
				float[] xB = ComputeCrossCorrelation(dataB, refB, block);

				for(int sampl = 0; sampl < _vectorLength; sampl++) {
					// Lag 0 sits at index N-1, so index N - _shift + sampl is lag sampl + 1 -
					// _shift. With N = 4096 and _shift = 60, each output block covers lags -59 to
					// 4036.
					result[block * _vectorLength + sampl] = (xA[_vectorLength - _shift + sampl] + xB[_vectorLength - _shift + sampl]) / 2;
				}
			}

			short[] output = Normalize(result);

			// Markers are placed after scaling so saturated samples keep their -2048 or 2047
			// values.
			if(ovf != null)
				PlaceOvfMap(output, ovf);

			return output;
		}

		/// <summary>
		///	バラバラに入っているデータから相関系列を作成する
		/// </summary>
		/// <param name="data">エネルギーデータ</param>
		/// <param name="BI">並べ替えに用いるベクトル</param>
		/// <returns>リファレンスベクトル</returns>
		protected float[] CreateCorrelationSequence(short[] data, int[] BI) {
			float[] result = new float[_vectorLength];

			for(int vector = 0; vector < BI.Length; vector++) {
				for(int sampl = 0; sampl < _vectorLength; sampl++) {
					result[sampl] += (data[BI[vector] * _vectorLength + sampl]);
				}
			}

			for(int sampl = 0; sampl < _vectorLength; sampl++) {
				// Dividing by the count turns the sum into the mean of the 7 or 15 listed blocks.
				result[sampl] = result[sampl] / (BI.Length);
			}

			return result;
		}

		/// <summary>
		/// クロスコリレーション
		/// </summary>
		/// <param name="data">処理対象データ</param>
		/// <param name="cr">リファレンスベクトル</param>
		/// <param name="ind">取出しブロック</param>
		/// <returns>クロスコリレーションの結果</returns>
		private float[] ComputeCrossCorrelation(short[] data, float[] cr, int ind) {
			float[] resultVector = new float[_vectorLength];

			for(int sampl = 0; sampl < _vectorLength; sampl++) {
				resultVector[sampl] = data[ind * _vectorLength + sampl];
			}

			return ApplyCrossCorrelation(resultVector, cr);
		}

		/// <summary>
		/// 相関計算
		/// </summary>
		/// <param name="x">左信号</param>
		/// <param name="y">右信号</param>
		/// <returns>相互相関</returns>
		private float[] ApplyCrossCorrelation(float[] x, float[] y) {
			float[] xPlus0 = new float[2 * _vectorLength];  // array before x padding with 0
			float[] yPlus0 = new float[2 * _vectorLength];  // array before y padding with 0

			// create array 
			for(int i = 0; i < _vectorLength; i++) {
				xPlus0[i] = x[i];
				yPlus0[i] = y[i];
			}

			_fft.LoadScalarData(xPlus0);
			_fft.DoFFT();
			float[] X = _fft.ReadData();

			_fft.LoadScalarData(yPlus0);
			_fft.DoFFT();
			float[] Y = _fft.ReadData();

			for(int i = 0; i < 2 * _vectorLength; i++) {
				// Negating the imaginary parts conjugates Y, so the product below is X times
				// conj(Y), whose inverse transform is the cross-correlation.
				Y[2 * i + 1] = -Y[2 * i + 1];
			}

			float[] yUp = new float[4 * _vectorLength];

			for(int i = 0; i < 2 * _vectorLength; i++) {
				float XRealElement = X[2 * i];
				float XImagElement = X[2 * i + 1];

				float YRealElement = Y[2 * i];
				float YImagElement = Y[2 * i + 1];

				float markReal = XRealElement * YRealElement - XImagElement * YImagElement;
				float markImag = XRealElement * YImagElement + YRealElement * XImagElement;

				yUp[2 * i] = markReal;
				yUp[2 * i + 1] = markImag;
			}

			_fft.LoadComplexData(yUp);
			_fft.DoIFFT();
			float[] result = _fft.ReadData();

			float[] callback = new float[2 * _vectorLength];

			for (int i = 0; i < 2 * _vectorLength; i++) {
				// Only the real part is kept, scaled by 1/(2N), the transform length.
				callback[i] = result[2 * i] / (2 * _vectorLength);
			}

			float[] finishCallback = new float[2 * _vectorLength - 1];

			// Negative lags -(N-1) to -1 come from the upper half. Index N is skipped, since with
			// N zeros padding each signal that entry is always zero.
			for(int i = 0; i < _vectorLength - 1; i++) {
				finishCallback[i] = callback[_vectorLength + 1 + i];
			}

			// Lags 0 to N-1 follow, which puts lag 0 at index N-1.
			for (int i = 0; i < _vectorLength; i++) {
				finishCallback[_vectorLength - 1 + i] = callback[i];
			}

			return finishCallback;
		}

		// block数8x+4 など処理できないケースはここで処理する

		protected short[] Otherwise(short[] dataA, short[] dataB) {
			// Uses the shorter length, and integer division truncates toward zero, so 3 and -4
			// average to 0.
			int length = Math.Min(dataA.Length, dataB.Length);
			short[] result = new short[length];

			for(int sampl = 0; sampl < length; sampl++) {
				result[sampl] = (short)((dataA[sampl] + dataB[sampl]) / 2);
			}

			return result;
		}

		/// <summary>
		/// 2047が連続して入っている部分をマーカーとして後で画像に載せられるように記録
		/// </summary>
		protected short[] CreateOvfMap(short[] data) {
			short[] result = new short[data.Length];
			bool mark = false;

			int blockCount = data.Length / _vectorLength;

			for (int block = 0; block < blockCount; block++) {
				// Stopping 5 short of the block end keeps each 6-sample run inside one block, so
				// runs starting in the last 5 offsets are not marked.
				for(int offset = 0; offset < _vectorLength - 5; offset++) {
					int sampl = block * _vectorLength + offset;

					short mark1val = data[sampl];

					if(mark1val == -(2048) || mark1val == INPUT_DATA_LEVEL) {
						// probe if next 5 samples are overflow code
						if(data[sampl + 1] == mark1val && data[sampl + 2] == mark1val &&
							data[sampl + 3] == mark1val && data[sampl + 4] == mark1val &&
							data[sampl + 5] == mark1val) {

							// Overlapping windows mark a longer run whole: eight 2047s at offsets
							// 10 to 17 match at 10, 11 and 12.
							mark = true;

							result[sampl] = mark1val;
							result[sampl + 1] = mark1val;
							result[sampl + 2] = mark1val;
							result[sampl + 3] = mark1val;
							result[sampl + 4] = mark1val;
							result[sampl + 5] = mark1val;
						}
					}
				}
			}

			// Null means no run was found, which lets Process skip PlaceOvfMap.
			return mark ? result : null;
		}

		protected short[] MergeOvfMap(short[] ovfA, short[] ovfB) {
			// When both maps are null, the result is null.
			if (ovfA == null)
				return ovfB;
			if (ovfB == null)
				return ovfA;

			short[] result = new short[Math.Min(ovfA.Length, ovfB.Length)];

			for (int sampl = 0; sampl < result.Length; sampl++) {
				// Where both channels are marked, A's value wins.
				if (ovfA[sampl] == 0)
					result[sampl] = ovfB[sampl];
				else
					result[sampl] = ovfA[sampl];
			}

			return result;
		}

		/// <summary>
		/// データの箱とマーカーを受け取ってマーカーを記したデータを返す
		/// </summary>
		protected void PlaceOvfMap(short[] data, short[] ovf) {
			// The map covers every input sample and can be longer than the output.
			int length = Math.Min(data.Length, ovf.Length);

			for(int sampl = 0; sampl < length; sampl++) {
				if(ovf[sampl] != 0)
					data[sampl] = ovf[sampl];
			}
		}

		private short[] Normalize(float[] dataI) {
			float dataMin = dataI.Min();
			// Scaling by the larger magnitude maps the result into -2046..2046. For a range of
			// -3..12, dataMax is 12, so 12 becomes 2046 and -3 truncates to -511.
			float dataMax = Math.Max(dataI.Max(), Math.Abs(dataMin));

			int length = dataI.Length;
			short[] output = new short[length];

			short amp = 2047 - 1;

			for(int sampl = 0; sampl < length; sampl++) {
				output[sampl] = (short)(dataI[sampl] / dataMax * amp);
			}

			return output;
		}
		#endregion
	}
}
