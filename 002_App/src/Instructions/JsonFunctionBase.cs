/*
 * Shared base for the String.Json functions: it fixes the printed function name and the argument
 * count, and prints calls back in source form.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Instructions
{
	using ModelHelpers;
	using ValueProviders;

    abstract class JsonFunctionBase : ParameterizedNode
    {
        public JsonFunctionBase( int pos, string method, int neededPar) : base(pos)
        {
            InfixText = "String.Json." + method ;
			RequiredParameterCount = neededPar;
			// One result replaces all the arguments, so two arguments give a net stack change of
			// -1.
			SetResultCount( 1-neededPar);
		}

		public override string ToInfixString( Func<string> popFunc, Operation thisToken)
		{
			if (ParameterCount <= 0) return InfixText;
			// All the parameters called in reverse order to pop
			return String.Format("{0}({1})", InfixText, String.Join( ",", Enumerable.Reverse( ComponentExtensions.CollectionHelper.Generate<string>( () => popFunc(), ParameterCount))));

		}
    }
}
