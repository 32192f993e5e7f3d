 /*
  * Holds one shared float constant, a small tolerance named Epsilon.
  */
 namespace HardCore
 {
     public class Constants
     {
         public const float Epsilon = 0.00001f;
     }
 }
