/*
 * Groups twelve public integer counts, an eleven-slot Buckets array and a nested CounterBlock into
 * one mutable record.
 */
using System;

namespace ModelHelpers
{
	internal class Counters
	{
		public Int32           FirstCount       ;
		public Int32           SecondCount      ;
		public Int32           ThirdCount       ;
		public Int32           FourthCount      ;
		public Int32           FifthCount       ;
		public Int32           SixthCount       ;
		public Int32           SeventhCount     ;
		/// <summary>
		/// Created with each instance, so it is never null on first read; valid indexes run from 0
		/// to 10, and anything outside throws IndexOutOfRangeException.
		/// </summary>
		public Int32[]         Buckets = new Int32[11];
		public Int32           EighthCount      ;
		public Int32           NinthCount       ;
		public Int32           TenthCount       ;
		public Int32           EleventhCount    ;
		public CounterBlock   Detail = new ModelHelpers.CounterBlock();
		public Int32           TwelfthCount     ;
		public Counters()
		{
		}
	}
}
