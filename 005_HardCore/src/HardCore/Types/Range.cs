 /*
  * Float interval value type with tolerant equality and clamping setters. The constructor rejects
  * a max below min by more than Epsilon. The Min, Max and Size setters clamp so the interval
  * cannot invert, while Set assigns both ends with no check. GetOffset computes the shift that
  * brings a smaller range inside this one, and + shifts both ends.
  */
 using System;

 namespace HardCore.Types
 {
     public struct Range
     {
         /// <summary>
         /// Static and writable, so changing it affects the constructor check and equality of every
         /// Range.
         /// </summary>
         public static float Epsilon = 0.00001f;

         float min;
         float max;

         public Range(float min, float max)
         {
             this.min = min;
             this.max = max;

             // Lets max sit up to Epsilon below min, e.g. (1.000005, 1) passes.
             if (this.max - this.min < -Epsilon)
             {
                 throw new ArgumentOutOfRangeException("Invalid range: " + this.ToString());
             }
         }

         public void Set(float min, float max)
         {
             this.min = min;
             this.max = max;
         }

         /// <summary>
         /// Sets min first, then max = min + size. A negative size gives an empty range at min.
         /// </summary>
         public void SetBySize(float min, float size)
         {
             this.min = min;
             this.Size = size;
         }

         public float Min
         {
             get { return min; }
             // Clamped to the current max, so Min = 7 on (0,5) gives (5,5).
             set { min = Math.Min(value, this.Max); }
         }

         public float Max
         {
             get { return this.max; }
             set { this.max = Math.Max(value, this.Min); }
         }

         public float Size
         {
             get { return max - min; }
             // Negative sizes become 0, which makes max equal min.
             set { max = min + Math.Max(value, 0.0f); }
         }

         /// <summary>
         /// Returns the shift to add to range so it fits inside this. With this (0,10): range
         /// (-2,3) gives +2, range (8,12) gives -2, and range (2,4) gives 0. A range larger than
         /// this throws.
         /// </summary>
         public float GetOffset(Range range)
         {
             if (range.Size > this.Size)
             {
                 throw new InvalidOperationException(string.Format("Offset range {0} is larger than target range {1}!", range, this));
             }

             float offset = 0.0f;

             if (range.min < this.min)
             {
                 offset = this.min - range.min;
             }
             else if (range.max > this.max)
             {
                 offset = this.max - range.max;
             }

             return offset;
         }

         public override int GetHashCode()
         {
             // Hashes the exact bits while == allows Epsilon, so two ranges that compare equal can
             // hash differently.
             return min.GetHashCode() ^ max.GetHashCode();
         }

         public override bool Equals(object obj)
         {
             return obj is Range && this == (Range)obj;
         }

         public override string ToString()
         {
             return string.Format("({0:0.000},{1:0.000})", this.min, this.max);
         }

         public static Range BySize(float min, float size)
         {
             return new Range(min, min + size);
         }

         public static bool operator == (Range a, Range b)
         {
             return Math.Abs(a.min - b.min) < Epsilon && Math.Abs(a.max - b.max) < Epsilon;
         }

         public static bool operator != (Range a, Range b)
         {
             return !(a == b);
         }

         public static Range operator + (Range a, float shift)
         {
             return new Range(a.min + shift, a.max + shift);
         }
     }
 }
