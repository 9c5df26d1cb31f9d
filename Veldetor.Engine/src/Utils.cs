/*
 * Static helpers for the loaders. String parsers turn serialized text back into floats, vectors,
 * quaternions, colors and matrices. A reflection routine assigns a string to a possibly nested
 * property and picks the parser by the property's type. A few math routines handle orientation and
 * point-to-segment distance. The parsers read fixed positions in the text, and text in any other
 * layout makes them throw or misread. All numeric parsing uses the invariant culture, so a period
 * is the decimal separator whatever the machine's locale.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
	public class Utils
	{
		public static float ParseFloat( string str )
        {
            // Parses through decimal before narrowing to float; decimal parsing rejects exponent
            // notation such as 1E-05.
            return (float)Convert.ToDecimal( str , CultureInfo.InvariantCulture );
        }

        public static Vector3 ParseVector3 ( string str )
        {
            Vector3 result = Vector3.Zero;

            string[] tokens = str.Split ( ',' );
            // Three comma-separated tokens mean the bracketed form, for example "(1,2,3)": the
            // first token loses its leading character and the last loses its trailing one.
            // Anything else is read as the lettered form "{X:1 Y:2 Z:3}".
            if(tokens.Length != 3)
            {
                int xIndex = str.IndexOf ( 'X' );
                int yIndex = str.IndexOf ( 'Y' );
                int zIndex = str.IndexOf ( 'Z' );

                // Each value starts two characters after its letter and ends one before the next
                // letter. In "{X:1 Y:2 Z:3}", X is at 1 and Y at 5, so X is Substring(3, 1) = "1".
                // The last value stops before the final character.
                string xValue = str.Substring ( xIndex + 2 , yIndex - 1 - ( xIndex + 2 ) );
                string yValue = str.Substring ( yIndex + 2 , zIndex - 1 - ( yIndex + 2 ) );
                string zValue = str.Substring ( zIndex + 2 , str.Length - 1 - ( zIndex + 2 ) );

                result.X = (float)Convert.ToDouble ( xValue , CultureInfo.InvariantCulture );
                result.Y = (float)Convert.ToDouble ( yValue , CultureInfo.InvariantCulture );
                result.Z = (float)Convert.ToDouble ( zValue , CultureInfo.InvariantCulture );
            }
            else
            {
                result.X = (float)Convert.ToDecimal( tokens[ 0 ].Substring ( 1 ) , CultureInfo.InvariantCulture );
                result.Y = (float)Convert.ToDecimal ( tokens[ 1 ] , CultureInfo.InvariantCulture );
                result.Z = (float)Convert.ToDecimal ( tokens[ 2 ].Substring ( 0 , tokens[ 2 ].Length - 1 ) , CultureInfo.InvariantCulture );
            }

            return result;
        }

		public static Quaternion ParseQuaternion( string str )
		{
			Quaternion result = Quaternion.Identity ;

            string[] tokens = str.Split ( ' ' );

            // Any colon selects the lettered form "{X:.. Y:.. Z:.. W:..}". Otherwise the text is
            // split on spaces, token 0 is skipped and tokens 1 to 4 are read, so "( 0 0 0 1)"
            // takes W from "1)" with its last character dropped.
            if (str.IndexOf(':') != -1)
            {
                int xIndex = str.IndexOf('X');
                int yIndex = str.IndexOf('Y');
                int zIndex = str.IndexOf('Z');
                int wIndex = str.IndexOf ( 'W' );

                string xValue = str.Substring ( xIndex + 2 , yIndex - 1 - ( xIndex + 2 ) );
                string yValue = str.Substring ( yIndex + 2 , zIndex - 1 - ( yIndex + 2 ) );
                string zValue = str.Substring ( zIndex + 2 , wIndex - 1 - ( zIndex + 2 ) );
                string wValue = str.Substring ( wIndex + 2 , str.Length - 1 - ( wIndex + 2 ) ); 

                result.X = (float)Convert.ToDouble ( xValue , CultureInfo.InvariantCulture );
                result.Y = (float)Convert.ToDouble ( yValue , CultureInfo.InvariantCulture );
                result.Z = (float)Convert.ToDouble ( zValue , CultureInfo.InvariantCulture );
                result.W = (float)Convert.ToDouble ( wValue , CultureInfo.InvariantCulture );
		    }
            else
            {
                result.X = (float)Convert.ToDecimal( tokens[ 1 ], CultureInfo.InvariantCulture );
                result.Y = (float)Convert.ToDecimal( tokens[ 2 ] , CultureInfo.InvariantCulture );
                result.Z = (float)Convert.ToDecimal( tokens[ 3 ] , CultureInfo.InvariantCulture );
                result.W = (float)Convert.ToDecimal( tokens[ 4 ].Substring ( 0 , tokens[ 4 ].Length - 1 ) , CultureInfo.InvariantCulture );
            }
			
		    return result;
		}

        public static Color ParseColor(string str)
        {
            // Alpha is never parsed and keeps the value from Color.Black. The text needs a leading
            // token: "( 255 128 0)" splits into "(", "255", "128", "0)", giving R 255, G 128 and B
            // 0.
            Color result = Color.Black;

            string[] tokens = str.Split(' ');
            result.R = Convert.ToByte(tokens[1] , CultureInfo.InvariantCulture);
            result.G = Convert.ToByte(tokens[2] , CultureInfo.InvariantCulture);
            result.B = Convert.ToByte(tokens[3].Substring(0 , tokens[3].Length - 1) , CultureInfo.InvariantCulture);

            return result;

        }

        public static Matrix ParseMatrix( string strValue )
        {
            // Starts all zero; every one of the sixteen entries is overwritten below.
            Matrix mMatrix = new Matrix();

            string tokens = strValue;
            // Each row is cut from index 2 up to and including the next closing brace. The text is
            // then advanced two characters past that brace, so rows must be separated by exactly
            // one character.
            int nextBarIndex = tokens.IndexOf ( "}" );

            string row1 = tokens.Substring ( 2 , nextBarIndex - 1 );
            tokens = tokens.Substring ( nextBarIndex + 2 );

            Vector4 values = ReadMatrix4Row ( row1 );
            mMatrix.M11 = values.X;
            mMatrix.M12 = values.Y;
            mMatrix.M13 = values.Z;
            mMatrix.M14 = values.W;

            nextBarIndex = tokens.IndexOf ( "}" );
            string row2 = tokens.Substring ( 2 , nextBarIndex - 1 );
            tokens = tokens.Substring ( nextBarIndex + 2 );

            Vector4 values2 = ReadMatrix4Row ( row2 );
            mMatrix.M21 = values2.X;
            mMatrix.M22 = values2.Y;
            mMatrix.M23 = values2.Z;
            mMatrix.M24 = values2.W;

            nextBarIndex = tokens.IndexOf ( "}" );
            string row3 = tokens.Substring ( 2 , nextBarIndex - 1 );
            tokens = tokens.Substring ( nextBarIndex + 2 );

            Vector4 values3 = ReadMatrix4Row ( row3 );
            mMatrix.M31 = values3.X;
            mMatrix.M32 = values3.Y;
            mMatrix.M33 = values3.Z;
            mMatrix.M34 = values3.W;

            nextBarIndex = tokens.IndexOf ( "}" );
            string row4 = tokens.Substring ( 2 , nextBarIndex - 1 );

            Vector4 values4 = ReadMatrix4Row ( row4 );
            mMatrix.M41 = values4.X;
            mMatrix.M42 = values4.Y;
            mMatrix.M43 = values4.Z;
            mMatrix.M44 = values4.W;

            return mMatrix;
        }

        public static Vector4 ReadMatrix4Row ( string strValue )
        {
            Vector4 result = Vector4.Zero;

            // Finds each value by the digit and colon that end its label. In "{M11:1 M12:0 M13:0
            // M14:0}", "1:" is at 3 and "2:" at 9, so X is Substring(5, 9-3-5) = "1". The minus 3
            // stops the value before the space and the two characters ahead of the next label
            // digit. W drops the final character.
            int xIndex = strValue.IndexOf ( "1:" );
            int yIndex = strValue.IndexOf ( "2:" );
            int zIndex = strValue.IndexOf ( "3:" );
            int wIndex = strValue.IndexOf ( "4:" );

            string xValue = strValue.Substring ( xIndex + 2 , yIndex - 3 - ( xIndex + 2 ) );
            string yValue = strValue.Substring ( yIndex + 2 , zIndex - 3 - ( yIndex + 2 ) );
            string zValue = strValue.Substring ( zIndex + 2 , wIndex - 3 - ( zIndex + 2 ) );
            string wValue = strValue.Substring ( wIndex + 2 , strValue.Length - 1 - ( wIndex + 2 ) );


            result.X = (float)Convert.ToDouble ( xValue , CultureInfo.InvariantCulture );
            result.Y = (float)Convert.ToDouble ( yValue , CultureInfo.InvariantCulture );
            result.Z = (float)Convert.ToDouble ( zValue , CultureInfo.InvariantCulture );
            result.W = (float)Convert.ToDouble ( wValue , CultureInfo.InvariantCulture );

            return result;
        }

        public static void ProcessObjectProperty( object obj , string propertyName , string propertyValue )
        {
            // A dotted name is a path: the part before the first dot names a property of obj, and
            // that property's current value receives the rest of the path, recursively. If the
            // property does not exist, nothing is set; a null value along the path makes the
            // recursive call throw.
            int index = propertyName.IndexOf ( "." );
            if(index != -1)
            {
                string remainderName = propertyName.Substring ( 0 , index );
                propertyName = propertyName.Substring ( index + 1 );
                var remainder = obj.GetType ().GetProperty ( remainderName );
                if(remainder != null)
                {
                    object remainder_obj = remainder.GetValue ( obj , null );
                    ProcessObjectProperty ( remainder_obj , propertyName , propertyValue );

                    return;
                }
            }
            else
            {
                // Actors take every plain property through SetActorProperty instead of reflection.
                if(obj is Actor)
                {
                    ( (Actor)obj ).SetActorProperty ( propertyName , propertyValue );
                }
                else
                {
                    var propInfo = obj.GetType ().GetProperty ( propertyName );
                    // Names with no matching property are ignored.
                    if ( propInfo != null )
                    {
                        var value = ConvertType ( propertyValue , propInfo.PropertyType );
                        propInfo.SetValue ( obj , value , null );
                    }
                }
                
            }
        }

        /// <summary>
        /// Name, Matrix, Vector3, Quaternion and Color use the engine's own formats. Every other type
        /// goes to Convert.ChangeType with the invariant culture.
        /// </summary>
        public static object ConvertType ( string obj , Type destinationType )
        {
            object value = null;
            if ( destinationType == typeof ( Name ) )
            {
                value = new Name ( obj );
            }
            else if ( destinationType == typeof ( Matrix ) )
            {
                value = Utils.ParseMatrix ( obj );
            }
            else if ( destinationType == typeof ( Vector3 ) )
            {
                value = Utils.ParseVector3 ( obj );
            }
            else if ( destinationType == typeof( Quaternion ) )
            {
                value = Utils.ParseQuaternion ( obj );
            }
            else if ( destinationType == typeof( Color ) )
            {
                value = Utils.ParseColor ( obj );
            }
            else
            {
                value = Convert.ChangeType ( obj , destinationType , CultureInfo.InvariantCulture );
            }

            return value;
        }

        public static Quaternion LookAt ( Vector3 position , Vector3 target )
        {
            // Yaw is measured from the -Z axis. A target straight down -Z gives pitch 0 and yaw 0,
            // which is the identity rotation. A target at +X gives yaw pi/2, which is passed
            // negated to CreateFromYawPitchRoll. Roll is always zero.
            Vector3 displacement = target - position;
            displacement.Normalize();
            float pitch = (float)Math.Atan2( displacement.Y, Math.Sqrt( displacement.X * displacement.X + displacement.Z * displacement.Z ) );
            float yaw = (float)Math.Atan2( displacement.X, -displacement.Z );

            return Quaternion.CreateFromYawPitchRoll( -yaw , pitch , 0f);
        }

        public static void GetEulerAngles ( Quaternion q , out float Yaw , out float Pitch , out float Roll )
        {
            // test equals 2(wx - yz). The identity quaternion gives 0, and so pitch, yaw and roll
            // of 0 in the standard case.
            float test = -2.0f*(q.Y*q.Z - q.W*q.X);
            // Past 0.9999 in magnitude the rotation is near a pole, where yaw and roll cannot be
            // told apart. Pitch is then set to about plus or minus pi/2, roll to 0, and the whole
            // turn goes into yaw.
            if ( Math.Abs ( test ) > QUAT_POLE_EPSILON_FLOAT )
            {
                Pitch = MathHelper.PiOver2 * test;
                Yaw = (float)Math.Atan2 ( -q.X * q.Z + q.W * q.Y , 0.5f - q.Y * q.Y - q.Z * q.Z);
                Roll = 0.0f;

                return;
            }

            // standard case
            Pitch = (float)Math.Asin ( test );
            Yaw = (float)Math.Atan2 ( q.X * q.Z + q.W * q.Y , 0.5f - q.X * q.X - q.Y * q.Y );
            Roll = (float)Math.Atan2 ( q.X * q.Y + q.W * q.Z , 0.5f - q.X * q.X - q.Z * q.Z );
        }

        public static void GetAxes(Quaternion rotation, out Vector3 forward , out Vector3 right , out Vector3 up)
        {
            // XNA's Forward is the negated third row of the rotation matrix, following its -Z
            // forward convention.
            Matrix m = Matrix.CreateFromQuaternion ( rotation );

            forward = m.Forward;
            right = m.Right;
            up = m.Up;
        }

        public const float QUAT_POLE_EPSILON_FLOAT = 0.9999f;
        public const float EPSILON = 0.000001f;

        public static Type GetTypeFromString ( string typeIdentifier )
        {
            Type type = null;
            // Matching by substring lets a full assembly-qualified name of these XNA types resolve
            // to the loaded types. Other names go to Type.GetType, which returns null when it
            // cannot find them.
            if(typeIdentifier.IndexOf("Microsoft.Xna.Framework.Vector3") != -1)
            {
                type = typeof ( Microsoft.Xna.Framework.Vector3 );
            }
            else if ( typeIdentifier.IndexOf ( "Microsoft.Xna.Framework.Vector2" ) != -1 )
            {
                type = typeof ( Microsoft.Xna.Framework.Vector2 );
            }
            else if ( typeIdentifier.IndexOf ( "Microsoft.Xna.Framework.Quaternion" ) != -1 )
            {
                type = typeof ( Microsoft.Xna.Framework.Quaternion );
            }
            else if ( typeIdentifier.IndexOf ( "Microsoft.Xna.Framework.Color" ) != -1 )
            {
                type = typeof ( Microsoft.Xna.Framework.Color );
            }
            else if ( typeIdentifier.IndexOf ( "Microsoft.Xna.Framework.Matrix" ) != -1 )
            {
                type = typeof ( Microsoft.Xna.Framework.Matrix );
            }

            if(type == null)
            {
                type = Type.GetType ( typeIdentifier );
            }

            return type;
        }

        public static float SqDistPointSegment ( Vector3 a , Vector3 b , Vector3 c )
        {
            // Squared distance from point c to segment ab. e is c's projection onto ab scaled by
            // |ab|: at or below 0 the nearest point is a, and at or above |ab| squared it is b.
            // For a=(0,0,0), b=(2,0,0) and c=(1,1,0), e=2 and f=4, so the result is 2 - 4/4 = 1.
            // If a equals b, e is 0 and no division happens.
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 bc = c - b;

            float e = Vector3.Dot ( ac , ab );
            if ( e <= 0.0f )
            {
                return Vector3.Dot ( ac , ac );
            }
            float f = Vector3.Dot ( ab , ab );
            if ( e >= f )
            {
                return Vector3.Dot ( bc , bc );
            }

            return Vector3.Dot ( ac, ac ) - e * e / f;
        }

        public static void ClosestPtPointSegment(Vector3 c, Vector3 a, Vector3 b, out float t , out Vector3 d)
        {
            // The point comes first here but last in SqDistPointSegment. For c=(1,1,0), a=(0,0,0)
            // and b=(2,0,0), the dot product is 2 and denom is 4, so t=0.5 and d=(1,0,0). When a
            // equals b, the first branch returns a without dividing.
            Vector3 ab = b - a;
            // Project c onto ab, computing parameterized position d(t) = a + t*(b – a)
            t = Vector3.Dot ( c - a , ab );
            // If outside segment, clamp t (and therefore d) to the closest endpoint
            if ( t <= 0.0f ) 
            { 
                t = 0.0f; 
                d = a;
            }
            else
            {
                float denom = Vector3.Dot ( ab , ab );
                if(t >= denom)
                {
                    t = 1.0f;
                    d = b;

                }
                else
                {
                    // Otherwise, compute projection from substitution
                    t = t / denom;
                    d = a + t * ab;
                }
            }
        }
	}
}
