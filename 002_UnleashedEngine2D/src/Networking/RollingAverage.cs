namespace UnleashedEngine2D.Networking
{
	/// <summary>
	/// Memory allocation-free class for creating a rolling average.
	/// </summary>
	class RollingAverage
	{
		/// <summary>
		/// Ring buffer of recent samples, with the sum kept up to date as values are added so the
		/// average costs no loop on each read.
		/// </summary>
		float[] sampleValues;
		int sampleCount;
		float valueSum;
		int currentPosition;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sampleCount">Number of samples in the rolling average</param>
		public RollingAverage(int sampleCount)
		{
			this.sampleValues = new float[sampleCount];
		}

		/// <summary>
		/// Optimized rolling average calculator.
		/// </summary>
		/// <param name="newValue"></param>
		public void AddValue(float newValue)
		{
			// Remove the oldest value
			this.valueSum -= this.sampleValues[this.currentPosition];

			// Add the new value
			this.valueSum += newValue;
			this.sampleValues[this.currentPosition] = newValue;

			// Advance the current position of the circular buffer
			this.currentPosition++;

			// sampleCount grows with the number of values added until the buffer is full, so early
			// averages divide by the real count; after two of five, 4 and 6 give 5.
			if( this.currentPosition > this.sampleCount )
			{
				this.sampleCount = this.currentPosition;
			}

			// Keeps the value sum from getting screwed
			if( this.currentPosition >= this.sampleValues.Length )
			{
				this.currentPosition = 0;
				// Each time the ring wraps, the sum is rebuilt from the stored samples so float
				// rounding from repeated add and subtract does not pile up.
				this.valueSum = 0.0f;

				foreach( float t in this.sampleValues )
				{
					valueSum += t;
				}
			}
		}

		/// <summary>
		/// Returns the average
		/// </summary>
		public float AverageValue
		{
			get
			{
				return (this.sampleCount == 0) ? 0.0f : this.valueSum / this.sampleCount;
			}
		}
	}
}
