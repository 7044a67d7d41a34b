using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Functor;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;



namespace torneTec.Common.Foundation.BasicDataStructures.Generator
{
    /// <summary>
    /// Base class for Generators.
    /// </summary>
    /// <typeparam name="T">Type of objects to be generated</typeparam>
    [ComVisible(false)]
    public abstract class GeneratorBase<T> : IGeneratorX<T>, IAdditionalInformation
    {
        /// <summary>
        /// Returns a <see cref="Bool3">Bool3</see> that indicates if generator is able to generate
        /// n (n&gt;=1) objects for the passed arguments.
        /// </summary>
        /// <param name="n">Number of required objects.</param>
        /// <param name="args">arguments that allow to specify the required objects</param>
        /// <returns>The return value has to be estimated by the generator and need not be 100% accurate.</returns>
        public virtual Bool3 CanGenerateMultiple(int n, params object[] args)
        {
            // The params array is passed on as the IList, so overriding only the "1" variants
            // covers both entry points.
            return CanGenerateMultiple1(n, args);
        }

        /// <summary>
        /// Returns a <see cref="Bool3">Bool3</see> that indicates if generator is able to generate
        /// n (n&gt;=1) objects for the passed arguments.
        /// </summary>
        /// <param name="n">Number of required objects.</param>
        /// <param name="args">arguments that allow to specify the required objects</param>
        /// <returns>The return value has to be estimated by the generator and need not be 100% accurate.</returns>
        public virtual Bool3 CanGenerateMultiple1(int n, System.Collections.IList args)
        {
            // Default answer is Unknown, never True or False; derived generators override this to
            // commit.
            return new Bool3(Bool3.BoolValues.IsUnknown);
        }

        /// <summary>
        /// Generates an object. Throws an exception if no object was generated.
        /// </summary>
        /// <param name="args">arguments that allow to specify the required object</param>
        /// <returns>an <typeparamref name="T">T</typeparamref> object</returns>
        public virtual T Generate(params object[] args)
        {
            // Funnels through Generate1, which asks GenerateMultiple1 for a single item.
            return Generate1(args);
        }
        /// <summary>
        /// Generates an object. Throws an exception if no object was generated.
        /// </summary>
        /// <param name="args">arguments that allow to specify the required object</param>
        /// <returns>an <typeparamref name="T">T</typeparamref> object</returns>
        public virtual T Generate1(System.Collections.IList args)
        {
            // Returns the first item yielded and stops enumerating. Any further items from a lazy
            // sequence are never produced.
            foreach (T item in GenerateMultiple1(1, args))
            {
                return item;
            }
            // Reached when GenerateMultiple1 yields nothing, including when it returns an empty
            // sequence.
            throw new System.Exception("No object generated");
        }

        /// <summary>
        /// generates n (n&gt;=1) objects as an <code>IEnumerable&lt;T&gt;</code> for the passed arguments. 
        /// </summary>
        /// <param name="n">Number of required objects</param>
        /// <param name="args">arguments that allow to specify the required objects</param>
        /// <returns>n (n&gt;=1) objects as an <code>IEnumerable&lt;T&gt;</code></returns>
        public virtual IEnumerable<T> GenerateMultiple(int n, params object[] args)
        {
            return GenerateMultiple1(n, args);
        }

        /// <summary>
        /// generates n (n&gt;=1) objects as an <code>IEnumerable&lt;T&gt;</code> for the passed arguments. 
        /// </summary>
        /// <param name="n">Number of required objects</param>
        /// <param name="args">arguments that allow to specify the required objects</param>
        /// <returns>n (n&gt;=1) objects as an <code>IEnumerable&lt;T&gt;</code></returns>
        public abstract IEnumerable<T> GenerateMultiple1(int n, System.Collections.IList args);

        /// <summary>
        /// Returns the range of elements that can be generate
        /// with <see cref="GenerateMultiple">GenerateMultiple</see> for the passed arguments.
        /// <br/> Default implementation returns (1, int.MaxValue).
        /// </summary>
        /// <param name="min">Minimal number of elements (&gt;=1) that can be generated.</param>
        /// <param name="max">Maximal number of elements (&gt;=min) that can be generated.</param>
        /// <param name="args">arguments that allow to specify the required objects</param>
        public virtual void GetGenerateMultipleRange(out int min, out int max, params object[] args)
        {
            GetGenerateMultipleRange1(out min, out max, args);
        }

        /// <summary>
        /// Returns the range of elements that can be generate
        /// with <see cref="GenerateMultiple">GenerateMultiple</see> for the passed arguments.
        /// <br/> Default implementation returns (1, int.MaxValue).
        /// </summary>
        /// <param name="min">Minimal number of elements (&gt;=1) that can be generated.</param>
        /// <param name="max">Maximal number of elements (&gt;=min) that can be generated.</param>
        /// <param name="args">arguments that allow to specify the required objects</param>
        public virtual void GetGenerateMultipleRange1(out int min, out int max, System.Collections.IList args)
        {
            // Default range is 1 to int.MaxValue, so n = 0 is outside the advertised range.
            min = 1;
            max = int.MaxValue;
        }

        /// <summary>
        /// No additional information by default; every name yields null.
        /// </summary>
        public virtual object AdditionalInformation(string name)
        {
            return null;
        }

        /// <summary>
        /// Setting additional information always fails unless overridden.
        /// </summary>
        public virtual bool SetAdditionalInformation(string name, object v)
        {
            return false;
        }
    }
}
