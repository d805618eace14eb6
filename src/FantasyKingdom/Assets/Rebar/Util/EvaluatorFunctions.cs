/*
 * Keeps a process-wide registry of named math functions for the expression evaluator, keyed by
 * names that begin with '@'. The static constructor loads the built-ins from typed dictionaries
 * grouped by arity. Each entry, built-in or added later, is wrapped in FunctionProperties, which
 * inspects the delegate's parameters by reflection to get its argument count, a trailing array for
 * varargs and a leading EvaluatorVariables context. AddFunction checks the name before storing it,
 * while the lookups index the dictionary directly, so HasFunction is the way to test first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Rebar.Util {
    public static class EvaluatorFunctions {
        /// <summary>
        /// Shared by all callers for the life of the process; additions and removals are seen by
        /// every later lookup.
        /// </summary>
        private static readonly Dictionary<string, FunctionProperties> AllFunctionProperties;

        static EvaluatorFunctions() {
            // Functions of no arguments; because this dictionary is first in the loop below, its
            // entries are the only built-ins registered as non-constant, which suits @rand
            // returning a new value on each call.
            Dictionary<string, Func<double>> f0args = new Dictionary<string, Func<double>> {
                { "@rand", () => UnityEngine.Random.value }
            };
            Dictionary<string, Func<double, double>> f1arg = new Dictionary<string, Func<double, double>> {
                { "@abs", Math.Abs },
                { "@floor", Math.Floor },
                { "@ceil", Math.Ceiling },
                { "@sqrt", Math.Sqrt },
                { "@sin", Math.Sin },
                { "@cos", Math.Cos },
                { "@tan", Math.Tan },
                { "@asin", Math.Asin },
                { "@acos", Math.Acos },
                { "@atan", Math.Atan },
                { "@sign", val => Math.Sign(val) },
                { "@round", Math.Round },
                { "@log10", Math.Log10 },
                { "@ln", Math.Log },
                { "@isNaN", val => double.IsNaN(val) ? 1 : 0 },
                { "@isInfinity", val => double.IsInfinity(val) ? 1 : 0 },
                { "@isPositiveInfinity", val => double.IsPositiveInfinity(val) ? 1 : 0 },
                { "@isNegativeInfinity", val => double.IsNegativeInfinity(val) ? 1 : 0 }
            };
            Dictionary<string, Func<double, double, double>> f2args = new Dictionary<string, Func<double, double, double>> {
                { "@min", Math.Min },
                { "@max", Math.Max },
                { "@atan2", Math.Atan2 },
                { "@log", Math.Log },
                { "@pingPong", Mathd.PingPong },
                { "@repeat", Mathd.Repeat }
            };
            Dictionary<string, Func<double, double, double, double>> f3args = new Dictionary<string, Func<double, double, double, double>> {
                { "@clamp", Mathd.Clamp },
                { "@lerp", Mathd.Lerp },
                { "@inverseLerp", Mathd.InverseLerp }
            };

            // @switch uses its first argument as a zero-based index into the arguments after it,
            // truncated and clamped to the last one. For (1, 10, 20, 30), Clamp(1, 0, 2) gives 1
            // and the result is args[2] = 20. A selector of 1.7 truncates to 1, 5 clamps to give
            // 30, and -3 clamps to give 10.
            Dictionary<string, Func<double[], double>> vArgs = new Dictionary<string, Func<double[], double>> {
                { "@switch", args => args[(int)Mathd.Clamp(args[0], 0, args.Length - 2) + 1] }
            };

            // Counts the dictionaries in the order listed; only the first, index 0, is registered
            // with constant = false.
            int index = 0;
            AllFunctionProperties = new Dictionary<string, FunctionProperties>();
            foreach (IDictionary dictionary in new IDictionary[] { f0args, f1arg, f2args, f3args, vArgs }) {
                foreach (string key in dictionary.Keys) {
                    // The non-generic IDictionary view lets one loop handle all five delegate
                    // types, and each value is cast back to Delegate.
                    AllFunctionProperties.Put(key, new FunctionProperties((Delegate)dictionary[key], index > 0));
                }
                index++;
            }
        }

        public struct FunctionProperties {
            public readonly Delegate Function;
            public readonly int ArgumentCount;
            public readonly bool Varargs;
            public readonly bool Constant;


            public FunctionProperties(Delegate function, bool constant) {
                this.Function = function;
                ParameterInfo[] parameters = function.Method.GetParameters();
                this.Constant = constant;
                bool hasEvaluatorVariablesArg;

                if (parameters.Length > 0) {
                    // A trailing array parameter marks varargs, and a leading EvaluatorVariables
                    // marks a context argument; neither is counted in ArgumentCount.
                    this.Varargs = parameters[parameters.Length - 1].ParameterType.IsArray;
                    hasEvaluatorVariablesArg = parameters[0].ParameterType == typeof(EvaluatorVariables);
                } else {
                    this.Varargs = false;
                    hasEvaluatorVariablesArg = false;
                }

                // Worked examples: Math.Abs gives 1. @switch's Func<double[], double> gives 1 - 1
                // = 0 fixed arguments, plus varargs. Func<EvaluatorVariables, string, double,
                // double> gives 3 - 1 = 2, namely the string and the double.
                ArgumentCount = parameters.Length - (Varargs ? 1 : 0) - (hasEvaluatorVariablesArg ? 1 : 0);
            }
        }

        /// <summary>
        /// Every AddFunction overload calls this. Unlike ValidFunctionName, it also rejects a name
        /// that is already registered, so a built-in must be removed with RemoveFunction before it
        /// can be replaced. A null name raises NullReferenceException.
        /// </summary>
        private static void CheckFunctionName(string name) {
            if (name == null) {
                throw new NullReferenceException("No function name provided");
            }
            if (AllFunctionProperties.ContainsKey(name)) {
                throw new ArgumentException("Function" + name + " is already defined");
            }
            if (!name.StartsWith("@") || name.Length < 2) {
                throw new ArgumentException("Function names must begin with an @ followed by at least one other character", "name");
            }
            if (name.Contains("$")) {
                throw new ArgumentException("Function names must not contain the '$' special character");
            }
            if (name.Contains(" ")) {
                throw new ArgumentException("Function names cannot contain a space character");
            }
            if (name.Contains("(") || name.Contains(")")) {
                throw new ArgumentException("Function names cannot contain a parenthesis character");
            }
        }

        public static bool ValidFunctionName(string name) {
            if (name == null) {
                return false;
            }
            if (!name.StartsWith("@") || name.Length < 2) {
                return false;
            }
            if (name.Contains("$") || name.Contains(" ") || name.Contains("(") || name.Contains(")")) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The overloads differ only in delegate type, so lambdas bind without casts. The typed
        /// ones default constant to false exactly when the delegate takes an EvaluatorVariables.
        /// </summary>
        public static void AddFunction(string name, Func<double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<string, double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, string, double> function, bool constant = false) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, string, double, double> function, bool constant = false) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<double, double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<EvaluatorVariables, double, double> function, bool constant = false) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<double, double, double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        public static void AddFunction(string name, Func<double, double, double, double> function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        /// <summary>
        /// Accepts any delegate shape, such as one ending in an array for varargs; its constant
        /// default is true even when the delegate takes an EvaluatorVariables.
        /// </summary>
        public static void AddFunction(string name, Delegate function, bool constant = true) {
            CheckFunctionName(name);
            AllFunctionProperties[name] = new FunctionProperties(function, constant);
        }

        /// <summary>
        /// Built-ins are not protected and can be removed; returns false when the name was not
        /// registered.
        /// </summary>
        public static bool RemoveFunction(string name) {
            return AllFunctionProperties.Remove(name);
        }

        public static bool HasFunction(string functionName) {
            return AllFunctionProperties.ContainsKey(functionName);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name.
        /// </summary>
        public static FunctionProperties GetFunctionProperties(string functionName) {
            return AllFunctionProperties[functionName];
        }

        /// <summary>
        /// Same lookup as GetFunctionProperties, so the same exception applies to an unknown name.
        /// </summary>
        public static Delegate GetFunction(string functionName) {
            return AllFunctionProperties[functionName].Function;
        }
    }
}
