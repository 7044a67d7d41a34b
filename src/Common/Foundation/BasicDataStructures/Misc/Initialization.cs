using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

[assembly: SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility")]
[assembly: SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Due to backward compatibility, stylecop violation needs to be removed manually")]
[assembly: System.Reflection.AssemblyVersion("26.1.0.0")]


namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public static class Initialization
    {
        private static bool s_Initialized;

        /// <summary>
        /// Basic foundation to use Basic Data Structures.
        /// </summary>
        #region Documentation

        /// <exception cref="InvalidOperationException"> Steerer Invalid Operation.</exception>
        /// <exception cref="Exception"> Assertions not initialized.</exception>
        /// <exception cref="Exception"> Host Environment Not Initialized.</exception>
        /// <exception cref="Exception"> Product Environment Not Initialized.</exception>
        /// <exception cref="NotSupportedException"> Initialization only supports steering mode.</exception>
        /// <exception cref="InvalidOperationException"> This operation is only supported in SteeredMode. </exception>
        /// <exception cref="InvalidOperationException"> ExceptionList: Cannot invoke on empty exception list. </exception>
        /// <exception cref="NotSupportedException"> The relative path computation is not supported by per default allocation.</exception>
        /// <exception cref="InvalidOperationException"> Interface must be initialized with "CreateWithBlackBox" before the operation can be invoked.</exception>
        /// <exception cref="InvalidOperationException"> Interface must be initialized with "CreateWithBlackBox" or "CreateWithParserInformation" before the operation can be invoked.</exception>
        /// <exception cref="NotSupportedException"> Not possible to compare a different subtype of AnyValue1 or AnyValue</exception>
        /// <exception cref="NotSupportedException"> Basic data structures framework must be uninitialized, when using ForTest instantiation.</exception>
        /// <exception cref="ApplicationException"> Casting invalid for property: node needs to be of type: XmlElement.</exception>
        /// <exception cref="ApplicationException"> Casting invalid for property: node needs to be of type: XmlNodeList.</exception>
        /// <exception cref="ApplicationException"> Parsing error: for property: The value can neither be parsed as Bool, nor as DateTime.</exception>
        /// <exception cref="ArgumentOutOfRangeException"> The given pair of steer channel and feature value is not supported.</exception>
        /// <exception cref="ApplicationException"> This operation is only supported for basic structures.</exception>
        #endregion
        public static void BasicInitialization()
        {
            BasicInitialization((VoidFunctor<string, SimpleInterpreter.SimpleInterpreter>)null);
        }

        /// <summary>
        /// Basic foundation to use Basic Data Structures.
        /// </summary>
        /// <param name="extendSimpleInterpreter">interpreter functor to support localization and to add additional functions</param>
        #region Documentation

        /// <exception cref="InvalidOperationException"> Steerer Invalid Operation.</exception>
        /// <exception cref="Exception"> Host Environment Not Initialized.</exception>
        /// <exception cref="Exception"> Product Environment Not Initialized.</exception>
        /// <exception cref="NotSupportedException"> Initialization only supports steering mode.</exception>
        /// <exception cref="InvalidOperationException"> This operation is only supported in SteeredMode. </exception>
        /// <exception cref="InvalidOperationException"> ExceptionList: Cannot invoke on empty exception list. </exception>
        /// <exception cref="NotSupportedException"> The relative path computation is not supported by per default allocation.</exception>
        /// <exception cref="InvalidOperationException"> Interface must be initialized with "CreateWithBlackBox" before the operation can be invoked.</exception>
        /// <exception cref="InvalidOperationException"> Interface must be initialized with "CreateWithBlackBox" or "CreateWithParserInformation" before the operation can be invoked.</exception>
        /// <exception cref="NotSupportedException"> Not possible to compare a different subtype of AnyValue1 or AnyValue</exception>
        /// <exception cref="NotSupportedException"> Basic data structures framework must be uninitialized, when using ForTest instantiation.</exception>
        /// <exception cref="ApplicationException"> Casting invalid for property: node needs to be of type: XmlElement.</exception>
        /// <exception cref="ApplicationException"> Casting invalid for property: node needs to be of type: XmlNodeList.</exception>
        /// <exception cref="ApplicationException"> Parsing error: for property: The value can neither be parsed as Bool, nor as DateTime.</exception>
        /// <exception cref="ArgumentOutOfRangeException"> The given pair of steer channel and feature value is not supported.</exception>
        /// <exception cref="ApplicationException"> This operation is only supported for basic structures.</exception>
        #endregion
        public static void BasicInitialization(VoidFunctor<string, SimpleInterpreter.SimpleInterpreter> extendSimpleInterpreter)
        {
            // This guard makes repeated calls cheap and stops registrations from running twice.
            // The flag is set before any step runs, so if a step throws, later calls still return
            // here and do not retry.
            if (s_Initialized)
                return;
            s_Initialized = true;
            // Assertions are set up first because the exception list above names "Assertions not
            // initialized" as a failure, and later steps may assert.
            AssertionImpl.Initialize1();
            // The arithmetic for the value types is registered before the type and cast helpers
            // and before localization runs, so any parsing done by those steps can already find
            // its functors.
            InitializeBasicArithmetic();
            ITypeHelper.Initialize();
            CastHelper.Initialize();
            VoidFunctor<SimpleInterpreter.SimpleInterpreter> extendSieFunctor = null;
            if (extendSimpleInterpreter != null)
                extendSieFunctor = sI => extendSimpleInterpreter("Localization", sI);
            LocalizationImpl.Initialize();
            LocalizationImpl.InterpretDefaultLocalization(extendSieFunctor);
            Task.FunctorBasedTask.Initialize();
            // The service point is filled before a steerer instance is created and used for the
            // directory setup below.
            torneTec.Common.Foundation.BasicDataStructures.Steerer.SimpleSteerer.FillISteererServicePoint();
            ISteerer steerer = new torneTec.Common.Foundation.BasicDataStructures.Steerer.SimpleSteerer();
            // The sub-directory functor is registered before the product directory is set, so both
            // use the same steerer. The false argument is passed on unchanged to
            // FileHelper.CreateDirectoryInfo1.
            torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment.Setter.SetSubDirectoryFunctor(
                (dI, subDirs) => FileHelper.CreateDirectoryInfo1(steerer, false, dI, subDirs));
            torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment.Setter.SetProductDirectory(FileHelper.ApplicationStartupDirectoryInfo(steerer));
        }


        /// <summary>
        /// Basic foundation to use Basic Data Structures in test programs.
        /// </summary>
        #region Documentation

        /// <exception cref="InvalidOperationException"> Steerer Invalid Operation.</exception>
        /// <exception cref="Exception"> Host Environment Not Initialized.</exception>
        /// <exception cref="Exception"> Product Environment Not Initialized.</exception>
        /// <exception cref="NotSupportedException"> Initialization only supports steering mode.</exception>
        /// <exception cref="NotSupportedException"> Basic data structures framework must be uninitialized, when using ForTest instantiation.</exception>
        #endregion
        public static void TestInitialization()
        {
            TestInitialization(new torneTec.Common.Foundation.BasicDataStructures.Steerer.SimpleSteerer());
        }


        /// <summary>
        /// Basic foundation to use Basic Data Structures in test programs.
        /// </summary>
        /// <param name="steerer">The steerer of the steering mode, used for the initialization</param>
        #region Documentation

        /// <exception cref="InvalidOperationException"> Steerer Invalid Operation.</exception>
        /// <exception cref="Exception"> Host Environment Not Initialized.</exception>
        /// <exception cref="Exception"> Product Environment Not Initialized.</exception>
        /// <exception cref="NotSupportedException"> Initialization only supports steering mode.</exception>
        /// <exception cref="NotSupportedException"> Basic data structures framework must be uninitialized, when using ForTest instantiation.</exception>
        #endregion
        public static void TestInitialization(ISteerer steerer)
        {
            // A normal initialization runs first. Because that call is idempotent, a test program
            // may already have called BasicInitialization. After it, the product directory is the
            // startup directory, and the line below may override it.
            BasicInitialization();
            Functor<string, System.IO.DirectoryInfo> directoryInfo = (s) => new System.IO.DirectoryInfo(s);
            // The installation set, product root and product directory are each taken from the
            // steerer, or else from TEST_<name> in the environment. A name with neither source
            // keeps its current value.
            SetInitValue<System.IO.DirectoryInfo>(steerer, "INSTALLATIONSET_DIR", directoryInfo,
                torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment.Setter.SetInstallationSetDirectory);
            SetInitValue<System.IO.DirectoryInfo>(steerer, "PRODUCTROOT_DIR", directoryInfo,
                torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment.Setter.SetProductRootDirectory);
            SetInitValue<System.IO.DirectoryInfo>(steerer, "PRODUCT_DIR", directoryInfo,
                torneTec.Common.Foundation.BasicDataStructureInterfaces.ProductEnvironment.Setter.SetProductDirectory);
        }

        /// <summary>
        /// Resolves one start-up value. A non-null steerer value wins and is cast straight to T,
        /// without the converter; the cast throws InvalidCastException on a mismatched type.
        /// Otherwise the environment variable "TEST_" + name is converted. If both are missing, the
        /// setter is not called and only an Info entry is written.
        /// </summary>
        private static void SetInitValue<T>(ISteerer steerer, string name, Functor<string, T> converter, VoidFunctor<T> setter)
        {
            T x = default(T);
            var value = steerer.Query(name);
            if (value != null)
                x = (T)value;
            else
            {
                var TestProduct = System.Environment.GetEnvironmentVariable("TEST_" + name);
                // An empty variable is not null, so it still reaches the converter. For a
                // DirectoryInfo, the empty path makes its constructor throw.
                if (TestProduct == null)
                {
                    steerer.Info("Initial value not set", name, converter, setter);
                    return;
                }
                x = converter(TestProduct);
            }
            setter(x);
        }

        /// <summary>
        /// Initializes all types with basic arithmetic operators, i.e. integers, booleans, strings, long ints, floats, doubles, DateTimes etc.
        /// </summary>
        public static void InitializeBasicArithmetic()
        {
            InitializeArithmeticObject();
            InitializeArithmeticString();
            InitializeArithmeticDateTime();
            InitializeArithmeticBoolean();
            InitializeArithmeticDouble();
            InitializeArithmeticFloat();
            InitializeArithmeticInt();
            InitializeArithmeticUInt();
            InitializeArithmeticLong();
            InitializeArithmeticULong();
            InitializeArithmeticShort();
            InitializeArithmeticUShort();
            InitializeArithmeticSByte();
            InitializeArithmeticByte();
            InitializeArithmeticDecimal();
            InitializeArithmeticNullableBoolean();
            InitializeArithmeticNullableDouble();
            InitializeArithmeticNullableFloat();
            InitializeArithmeticNullableInt();
            InitializeArithmeticNullableUInt();
            InitializeArithmeticNullableLong();
            InitializeArithmeticNullableULong();
            InitializeArithmeticNullableShort();
            InitializeArithmeticNullableUShort();
            InitializeArithmeticNullableSByte();
            InitializeArithmeticNullableByte();
            InitializeArithmeticNullableDecimal();
        }

        /// <summary>
        /// The raw string is returned unchanged and never fails, so Object parsing just keeps the
        /// text. The style and provider are ignored.
        /// </summary>
        private static bool TryParseObject(string s, NumberStyles numberStyle, System.IFormatProvider formatProvider, out Object v)
        {
            v = s;
            return true;    // must never fail
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type Object.
        /// </summary>
        public static void InitializeArithmeticObject()
        {
            Arithmetic<Object>.SetTryParseFunctor(TryParseObject);
        }

        private static bool TryParseString(string s, NumberStyles numberStyle, System.IFormatProvider formatProvider, out String v)
        {
            v = s;
            return true;    // must never fail
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type string.
        /// </summary>
        public static void InitializeArithmeticString()
        {
            Arithmetic<String>.SetTryParseFunctor(TryParseString);
            // The empty string is the additive identity for concatenation. Compare is
            // culture-sensitive, and under it null sorts before any string.
            Arithmetic<String>.Zero = "";
            Arithmetic<String>.SetAddFunctor(
                (x, y) => x + y);
            Arithmetic<String>.SetCompareFunctor(
                (x, y) => String.Compare(x, y));
        }

        private static bool TryParseDateTime(string s, NumberStyles numberStyle, System.IFormatProvider formatProvider, out DateTime v)
        {
            // AdjustToUniversal turns any parsed offset or local time into UTC. For example,
            // "2000-01-01T12:00+02:00" becomes 10:00 UTC. The number style is ignored.
            return DateTime.TryParse(s, formatProvider, System.Globalization.DateTimeStyles.AdjustToUniversal, out v);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type DateTime.
        /// </summary>
        public static void InitializeArithmeticDateTime()
        {
            Arithmetic<DateTime>.SetTryParseFunctor(TryParseDateTime);
        }

        private static bool TryParseBoolean(
            string s, NumberStyles numberStyle, System.IFormatProvider formatProvider, out Boolean v)
        {
            // Only "True"/"False" (any case, with surrounding whitespace) parse; the style and
            // provider are ignored.
            return Boolean.TryParse(s, out v);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type bool.
        /// </summary>
        public static void InitializeArithmeticBoolean()
        {
            Arithmetic<Boolean>.SetTryParseFunctor(TryParseBoolean);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable bool.
        /// </summary>
        public static void InitializeArithmeticNullableBoolean()
        {
            // For bool, false counts as smaller than true, and equal values are never smaller.
            Arithmetic<Nullable<bool>>.SetIsSmallerFunctor(GetNullableFunctor<bool>((v1, v2) => !v1.Equals(v2) && v1.Equals(false)));
        }

        /// <summary>
        /// Lifts a comparison on T to T?. If either side is null, it throws instead of choosing an
        /// order, so nulls cannot be compared.
        /// </summary>
        private static Functor<Nullable<T>, Nullable<T>, bool> GetNullableFunctor<T>(Functor<T, T, bool> f)
            where T : struct
        {
            return (v1, v2) => {
                if (!v1.HasValue || !v2.HasValue)
                    throw new Exception("Argument must be non-null for operation");
                return f(v1.Value, v2.Value);
            };
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type double.
        /// </summary>
        public static void InitializeArithmeticDouble()
        {
            Arithmetic<double>.SetAddFunctor((v1, v2) => v1 + v2);
            Arithmetic<double>.SetSubtractFunctor((v1, v2) => v1 - v2);
            Arithmetic<double>.SetMinusFunctor((v) => -v);
            Arithmetic<double>.Zero = 0.0;
            Arithmetic<double>.SetMultFunctor((v1, v2) => v1 * v2);
            Arithmetic<double>.SetDivideFunctor((v1, v2) => v1 / v2);
            Arithmetic<double>.SetInverseFunctor((v) => 1.0 / v);
            Arithmetic<double>.One = 1.0;
            Arithmetic<double>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            // Double, float and decimal are flagged as not completely ordered. Integers are
            // flagged true.
            Arithmetic<double>.IsCompleteOrder = false;
            Arithmetic<double>.SetTryParseFunctor(TryParseDouble);
        }

        private static bool TryParseDouble(
            string s, NumberStyles style, System.IFormatProvider provider, out double result)
        {
            if (double.TryParse(s, style, provider, out result))
            {
                // An infinite result is accepted only when the text itself contains "∞". Otherwise
                // an overflowing literal such as "1E400" would silently parse as infinity instead
                // of going through the retry below.
                if (!(double.IsPositiveInfinity(result) || double.IsNegativeInfinity(result)) || s.Contains("∞"))
                    return true;
            }
            // These exact, case-sensitive spellings are accepted as infinities even where the
            // format provider does not recognise them.
            if (s == "Infinity")
            {
                result = double.PositiveInfinity;
                return true;
            }
            if (s == "-Infinity")
            {
                result = double.NegativeInfinity;
                return true;
            }
            // A null string already failed above, because double.TryParse returns false for null.
            // This check guards the IndexOf call below against that null.
            if (s != null)
            {
                int i = s.IndexOf('E');
                // The test is i > 0 and not i >= 0, so a leading 'E' gets no retry. That also
                // keeps Substring(0, i - 1) from being called with a negative length.
                if (i > 0)
                {
                    // speial case e.g. 1.3E400
                    double v;
                    // Retries with the character just before the 'E' removed, so the mantissa
                    // loses its last digit and the exponent stays. A value such as "1.3E400" is
                    // out of range for double and would come back as infinity. This retry is
                    // reached only when the first parse failed or gave an infinity without "∞" in
                    // the text.
                    if (double.TryParse(s.Substring(0, i - 1) + s.Substring(i), style, provider, out v))
                    {
                        if (v > 0.0)
                        {
                            // Accepts the clamp only when the shortened value comes within
                            // 1.7976931348623156E+300 of double.MaxValue; any other overflow still
                            // fails. The returned value is then the largest finite double, not
                            // infinity.
                            if (double.MaxValue - v < 1.7976931348623156E+300)
                            {
                                result = double.MaxValue;
                                return true;
                            }
                        }
                        else
                        {
                            // This is the mirror case for negative values, which clamp to
                            // double.MinValue. A shortened value of exactly 0.0 also lands in this
                            // branch.
                            if (v - double.MinValue < 1.7976931348623156E+300)
                            {
                                result = double.MinValue;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable double.
        /// </summary>
        public static void InitializeArithmeticNullableDouble()
        {
            Arithmetic<Nullable<double>>.SetIsSmallerFunctor(GetNullableFunctor<double>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type float.
        /// </summary>
        public static void InitializeArithmeticFloat()
        {
            Arithmetic<float>.SetAddFunctor((v1, v2) => v1 + v2);
            Arithmetic<float>.SetSubtractFunctor((v1, v2) => v1 - v2);
            Arithmetic<float>.SetMinusFunctor((v) => -v);
            Arithmetic<float>.Zero = 0;
            Arithmetic<float>.SetMultFunctor((v1, v2) => v1 * v2);
            Arithmetic<float>.SetDivideFunctor((v1, v2) => v1 / v2);
            Arithmetic<float>.SetInverseFunctor((v) => 1.0f / v);
            Arithmetic<float>.One = 1;
            Arithmetic<float>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<float>.IsCompleteOrder = false;
            Arithmetic<float>.SetTryParseFunctor(TryParseFloat);
        }

        private static bool TryParseFloat(
            string s, NumberStyles style, System.IFormatProvider provider, out float result)
        {
            if (float.TryParse(s, style, provider, out result))
            {
                // As with double, an infinite float result counts as success only when "∞" is in
                // the text. There is no clamping retry for float, so "1E40" fails.
                if (!(float.IsPositiveInfinity(result) || float.IsNegativeInfinity(result)) || s.Contains("∞"))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable float.
        /// </summary>
        public static void InitializeArithmeticNullableFloat()
        {
            Arithmetic<Nullable<float>>.SetIsSmallerFunctor(GetNullableFunctor<float>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type long.
        /// </summary>
        public static void InitializeArithmeticLong()
        {
            Arithmetic<Int64>.SetAddFunctor((v1, v2) => v1 + v2);
            Arithmetic<Int64>.SetSubtractFunctor((v1, v2) => v1 - v2);
            Arithmetic<Int64>.SetMinusFunctor((v) => -v);
            Arithmetic<Int64>.Zero = 0;
            Arithmetic<Int64>.SetMultFunctor((v1, v2) => v1 * v2);
            Arithmetic<Int64>.SetDivideFunctor((v1, v2) => v1 / v2);
            // Integer inverse truncates. For example, 1 / 1 = 1, 1 / -1 = -1, 1 / 2 = 0, and 1 / 0
            // throws DivideByZeroException.
            Arithmetic<Int64>.SetInverseFunctor((v) => 1 / v);
            Arithmetic<Int64>.One = 1;
            Arithmetic<Int64>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<Int64>.IsCompleteOrder = true;
            Arithmetic<Int64>.SetTryParseFunctor(Int64.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable Int64.
        /// </summary>
        public static void InitializeArithmeticNullableLong()
        {
            Arithmetic<Nullable<Int64>>.SetIsSmallerFunctor(GetNullableFunctor<Int64>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type ulong.
        /// </summary>
        public static void InitializeArithmeticULong()
        {
            Arithmetic<UInt64>.SetAddFunctor((v1, v2) => v1 + v2);
            Arithmetic<UInt64>.SetSubtractFunctor((v1, v2) => v1 - v2);
            // Unsigned types have no negation, so Minus throws for every input. Subtraction wraps
            // instead: in the default unchecked context, 2u - 3u is UInt32.MaxValue.
            Arithmetic<UInt64>.SetMinusFunctor((v) => { throw new NotSupportedException(); });
            Arithmetic<UInt64>.Zero = 0;
            Arithmetic<UInt64>.SetMultFunctor((v1, v2) => v1 * v2);
            Arithmetic<UInt64>.SetDivideFunctor((v1, v2) => v1 / v2);
            Arithmetic<UInt64>.SetInverseFunctor((v) => 1 / v);
            Arithmetic<UInt64>.One = 1;
            Arithmetic<UInt64>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<UInt64>.IsCompleteOrder = true;
            Arithmetic<UInt64>.SetTryParseFunctor(UInt64.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable UInt64.
        /// </summary>
        public static void InitializeArithmeticNullableULong()
        {
            Arithmetic<Nullable<UInt64>>.SetIsSmallerFunctor(GetNullableFunctor<UInt64>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type sbyte.
        /// </summary>
        public static void InitializeArithmeticSByte()
        {
            // The operands are widened to int and cast back, which wraps in unchecked context. For
            // example, 127 + 1 becomes -128. Byte and sbyte register no multiply, divide or
            // inverse.
            Arithmetic<SByte>.SetAddFunctor((v1, v2) => (sbyte)(v1 + v2));
            Arithmetic<SByte>.SetSubtractFunctor((v1, v2) => (sbyte)(v1 - v2));
            Arithmetic<SByte>.SetMinusFunctor((v) => (sbyte)(-v));
            Arithmetic<SByte>.Zero = 0;
            Arithmetic<SByte>.One = 1;
            Arithmetic<SByte>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<SByte>.IsCompleteOrder = true;
            Arithmetic<SByte>.SetTryParseFunctor(SByte.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable SByte.
        /// </summary>
        public static void InitializeArithmeticNullableSByte()
        {
            Arithmetic<Nullable<SByte>>.SetIsSmallerFunctor(GetNullableFunctor<SByte>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type byte.
        /// </summary>
        public static void InitializeArithmeticByte()
        {
            Arithmetic<Byte>.SetAddFunctor((v1, v2) => (byte)(v1 + v2));
            Arithmetic<Byte>.SetSubtractFunctor((v1, v2) => (byte)(v1 - v2));
            // Byte negation wraps: -1 becomes 255. Any non-zero input gives 256 - v.
            Arithmetic<Byte>.SetMinusFunctor((v) => (byte)(-v));
            Arithmetic<Byte>.Zero = 0;
            Arithmetic<Byte>.One = 1;
            Arithmetic<Byte>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<Byte>.IsCompleteOrder = true;
            Arithmetic<Byte>.SetTryParseFunctor(Byte.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable byte.
        /// </summary>
        public static void InitializeArithmeticNullableByte()
        {
            Arithmetic<Nullable<Byte>>.SetIsSmallerFunctor(GetNullableFunctor<Byte>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type int.
        /// </summary>
        public static void InitializeArithmeticInt()
        {
            Arithmetic<Int32>.SetAddFunctor((v1, v2) => v1 + v2);
            Arithmetic<Int32>.SetSubtractFunctor((v1, v2) => v1 - v2);
            Arithmetic<Int32>.SetMinusFunctor((v) => -v);
            Arithmetic<Int32>.Zero = 0;
            Arithmetic<Int32>.SetMultFunctor((v1, v2) => v1 * v2);
            Arithmetic<Int32>.SetDivideFunctor((v1, v2) => v1 / v2);
            Arithmetic<Int32>.SetInverseFunctor((v) => 1 / v);
            Arithmetic<Int32>.One = 1;
            Arithmetic<Int32>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<Int32>.IsCompleteOrder = true;
            Arithmetic<Int32>.SetTryParseFunctor(Int32.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable int.
        /// </summary>
        public static void InitializeArithmeticNullableInt()
        {
            Arithmetic<Nullable<Int32>>.SetIsSmallerFunctor(GetNullableFunctor<Int32>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type uint.
        /// </summary>
        public static void InitializeArithmeticUInt()
        {
            Arithmetic<UInt32>.SetAddFunctor((v1, v2) => v1 + v2);
            Arithmetic<UInt32>.SetSubtractFunctor((v1, v2) => v1 - v2);
            Arithmetic<UInt32>.SetMinusFunctor((v) => { throw new NotSupportedException(); });
            Arithmetic<UInt32>.Zero = 0;
            Arithmetic<UInt32>.SetMultFunctor((v1, v2) => v1 * v2);
            Arithmetic<UInt32>.SetDivideFunctor((v1, v2) => v1 / v2);
            Arithmetic<UInt32>.SetInverseFunctor((v) => 1 / v);
            Arithmetic<UInt32>.One = 1;
            Arithmetic<UInt32>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<UInt32>.IsCompleteOrder = true;
            Arithmetic<UInt32>.SetTryParseFunctor(UInt32.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable UInt32.
        /// </summary>
        public static void InitializeArithmeticNullableUInt()
        {
            Arithmetic<Nullable<UInt32>>.SetIsSmallerFunctor(GetNullableFunctor<UInt32>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type short.
        /// </summary>
        public static void InitializeArithmeticShort()
        {
            // Unlike sbyte, short results go through Convert, which throws OverflowException when
            // out of range. For example, 32767 + 1 throws instead of wrapping.
            Arithmetic<Int16>.SetAddFunctor((v1, v2) => Convert.ToInt16(v1 + v2));
            Arithmetic<Int16>.SetSubtractFunctor((v1, v2) => Convert.ToInt16(v1 - v2));
            Arithmetic<Int16>.SetMinusFunctor((v) => Convert.ToInt16(-v));
            Arithmetic<Int16>.Zero = 0;
            Arithmetic<Int16>.SetMultFunctor((v1, v2) => Convert.ToInt16(v1 * v2));
            Arithmetic<Int16>.SetDivideFunctor((v1, v2) => Convert.ToInt16(v1 / v2));
            Arithmetic<Int16>.SetInverseFunctor((v) => Convert.ToInt16(1 / v));
            Arithmetic<Int16>.One = 1;
            Arithmetic<Int16>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<Int16>.IsCompleteOrder = true;
            Arithmetic<Int16>.SetTryParseFunctor(Int16.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable short.
        /// </summary>
        public static void InitializeArithmeticNullableShort()
        {
            Arithmetic<Nullable<Int16>>.SetIsSmallerFunctor(GetNullableFunctor<Int16>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type ushort.
        /// </summary>
        public static void InitializeArithmeticUShort()
        {
            Arithmetic<UInt16>.SetAddFunctor((v1, v2) => Convert.ToUInt16(v1 + v2));
            // Convert makes ushort subtraction below zero throw. For example, 1 - 2 gives -1 as an
            // int, and Convert.ToUInt16 rejects it.
            Arithmetic<UInt16>.SetSubtractFunctor((v1, v2) => Convert.ToUInt16(v1 - v2));
            Arithmetic<UInt16>.SetMinusFunctor((v) => { throw new NotSupportedException(); });
            Arithmetic<UInt16>.Zero = 0;
            Arithmetic<UInt16>.SetMultFunctor((v1, v2) => Convert.ToUInt16(v1 * v2));
            Arithmetic<UInt16>.SetDivideFunctor((v1, v2) => Convert.ToUInt16(v1 / v2));
            Arithmetic<UInt16>.SetInverseFunctor((v) => Convert.ToUInt16(1 / v));
            Arithmetic<UInt16>.One = 1;
            Arithmetic<UInt16>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<UInt16>.IsCompleteOrder = true;
            Arithmetic<UInt16>.SetTryParseFunctor(UInt16.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable UInt16.
        /// </summary>
        public static void InitializeArithmeticNullableUShort()
        {
            Arithmetic<Nullable<UInt16>>.SetIsSmallerFunctor(GetNullableFunctor<UInt16>((v1, v2) => v1 < v2));
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type decimal.
        /// </summary>
        public static void InitializeArithmeticDecimal()
        {
            Arithmetic<Decimal>.SetAddFunctor((v1, v2) => v1 + v2);
            Arithmetic<Decimal>.SetSubtractFunctor((v1, v2) => v1 - v2);
            Arithmetic<Decimal>.SetMinusFunctor((v) => -v);
            Arithmetic<Decimal>.Zero = 0;
            Arithmetic<Decimal>.SetMultFunctor((v1, v2) => v1 * v2);
            Arithmetic<Decimal>.SetDivideFunctor((v1, v2) => v1 / v2);
            // Decimal inverse is exact only where the quotient fits in 28 to 29 digits; 1 / 3
            // rounds. 1 / 0 throws DivideByZeroException.
            Arithmetic<Decimal>.SetInverseFunctor((v) => 1 / v);
            Arithmetic<Decimal>.One = 1;
            Arithmetic<Decimal>.SetIsSmallerFunctor((v1, v2) => v1 < v2);
            Arithmetic<Decimal>.IsCompleteOrder = false;
            Arithmetic<Decimal>.SetTryParseFunctor(Decimal.TryParse);
        }

        /// <summary>
        /// Initializes the basic arithmetic operators for type nullable decimal.
        /// </summary>
        public static void InitializeArithmeticNullableDecimal()
        {
            Arithmetic<Nullable<Decimal>>.SetIsSmallerFunctor(GetNullableFunctor<Decimal>((v1, v2) => v1 < v2));
        }
    }
}
