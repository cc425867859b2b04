/*
 * Builds delegates that call a given constructor directly, by emitting a tiny dynamic method for
 * each constructor. Also checks whether a type carries the deprecation attribute.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Dorvetec.Utils;

namespace Scheduling {
    internal class ConstructorDelegateFactory {
        public static Func<T, TReturn> CreateFactory<T, TReturn>(ConstructorInfo ctorInfo, string delName) {
            // Making TReturn the owner type lets the method reach that type's non-public
            // constructors. ctorInfo must take exactly one argument that accepts a T.
            var deleg = new DynamicMethod(delName, typeof(TReturn), new[] { typeof(T) }, typeof(TReturn));
            var codeBuilder = deleg.GetILGenerator();
            // Loads the single argument, newobj runs the constructor with it, and ret hands back
            // the new instance.
            codeBuilder.Emit(OpCodes.Ldarg_0);
            codeBuilder.Emit(OpCodes.Newobj, ctorInfo);
            codeBuilder.Emit(OpCodes.Ret);
            return deleg.CreateDelegate(typeof(Func<T, TReturn>)) as Func<T, TReturn>; // Create Factory Object
        }

        public static Func<TReturn> CreateParameterlessFactory<TReturn>(ConstructorInfo ctorInfo, string delName) {
            var deleg = new DynamicMethod(delName, typeof(TReturn), Type.EmptyTypes, typeof(TReturn));
            var codeBuilder = deleg.GetILGenerator();
            codeBuilder.Emit(OpCodes.Newobj, ctorInfo);
            codeBuilder.Emit(OpCodes.Ret);
            return deleg.CreateDelegate(typeof(Func<TReturn>)) as Func<TReturn>; // Create Factory Object
        }

        public static bool IsDeprecated(Type type) {
            // inherit is false, so only an attribute placed on the type itself counts, not one on
            // a base class.
            var attrs = type.GetCustomAttributes(typeof(DeprecatedAttribute), false);
            return attrs is { Length: > 0 };
        }
    }
}
