/*
 * Holds a table of named variables for the expression evaluator, each mapped to a VariableValue
 * that is evaluated when read. A shared Instance is loaded in the static constructor with time and
 * math globals, and their names then become reserved, so on that instance they can be neither
 * replaced nor removed. Other instances have no reserved names. Reads go through GetValue, which
 * returns 0 for unknown names and breaks cycles where a variable's evaluation comes back to
 * itself. A separate string-to-object map, created on first write, holds arbitrary context values.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rebar.Util {
    public sealed class EvaluatorVariables : IEnumerable, IEnumerable<KeyValuePair<string, VariableValue>> {
        /// <summary>
        /// '.' is not in this list, which is why dotted names such as "Time.Time" are accepted.
        /// </summary>
        private const string InvalidCharacters = " @~!%^&*()-+=/<>|,";
        private Dictionary<string, VariableValue> variables = new Dictionary<string, VariableValue>();
        /// <summary>
        /// Names currently being evaluated on this instance, used by GetValue to detect cycles.
        /// </summary>
        private HashSet<string> equatingVariables = new HashSet<string>();

        private Dictionary<string, object> arbitraryContext;
        
        IEnumerator IEnumerable.GetEnumerator() {
            return variables.GetEnumerator();
        }

        /// <summary>
        /// The field initializer runs before the static constructor body, so the instance already
        /// exists when the constructor loads it.
        /// </summary>
        private static EvaluatorVariables instance = new EvaluatorVariables();

        private HashSet<string> ReservedNames;

        static EvaluatorVariables() {
            // ReservedNames is still null while these are added, so CheckReserved lets them
            // through.
            instance.SetVariable("Time.BestGuess", () => TimeUtil.ToSecondsSince1970(TimeUtil.BestGuessCurrentDateTime));
            instance.SetVariable("Time.Time", () => UnityEngine.Time.time);
            instance.SetVariable("Time.Delta", () => UnityEngine.Time.deltaTime);
            // Plain doubles convert implicitly to constant VariableValues, while the parameterless
            // lambdas above are re-read on each access.
            instance.SetVariable("Math.PI", Math.PI);
            instance.SetVariable("Math.E", Math.E);
            instance.SetVariable("Math.Rad2Deg", 180.0 / Math.PI);
            instance.SetVariable("Math.Deg2Rad", Math.PI / 180.0);
            instance.SetVariable("Infinity", Double.PositiveInfinity);
            instance.SetVariable("Epsilon", Double.Epsilon);
            instance.SetVariable("MaxValue", Double.MaxValue);
            instance.SetVariable("MinValue", Double.MinValue);
            instance.SetVariable("NaN", Double.NaN);
            instance.SetVariable("Android", 1.0);

            // Only the shared instance ever gets a reserved set.
            instance.ReservedNames = new HashSet<string>(instance.variables.Keys);
            instance.ReservedNames.TrimExcess();
        }

        public static EvaluatorVariables Instance {
            get { return instance; }
        }

        public T GetContextValue<T>(string key, T defaultValue = default(T)) {
            return arbitraryContext.Get<T, string, object>(key, defaultValue);
        }

        public void SetContextValue(string key, object value) {
            if (arbitraryContext == null) {
                arbitraryContext = new Dictionary<string, object>();
            }

            arbitraryContext[key] = value;
        }

        /// <summary>
        /// The getter evaluates with no secondary context; the setter stores the double as a
        /// constant through the implicit conversion to VariableValue.
        /// </summary>
        public double this[string name] {
            get {
                EvaluatorVariables dummy = null;
                return GetValue(name, ref dummy);
            }
            set {
                SetVariable(name, value);
            }
        }

        public double GetValue(string name, ref EvaluatorVariables secondaryContext) {
            // A name that is already being evaluated means its value depends on itself; returning
            // 0 with a warning stops the recursion.
            if (equatingVariables.Contains(name)) {
                Log.W("loop detected evaluating variable \"{0}\"", name);
                return 0.0;
            }

            if (!variables.ContainsKey(name)) {
                return 0.0;
            }

            // The name is marked before evaluation and unmarked in finally, so the guard is lifted
            // even if evaluation throws.
            equatingVariables.Add(name);

            try {
                VariableValue value = variables[name];
                return value.GetCurrentValue(ref secondaryContext);
            } finally {
                equatingVariables.Remove(name);
            }
        }

        public static void ValidateVariableName(string name) {
            // null is caught by the name.Length bit.
            if (name.Length == 0) {
                throw new ArgumentException("Zero-length variable name.", "name");
            }

            // For example "_x" and "Time.Delta" pass, "2x" fails here, and "a-b" fails in the loop
            // below.
            if (!Char.IsLetter(name[0]) && name[0] != '_') {
                throw new ArgumentException("Invalid variable name. Variable names must start with a letter or underscore.", "name");
            }

            foreach (char c in InvalidCharacters) {
                if (name.Contains(Char.ToString(c))) {
                    throw new ArgumentException("Invalid variable name. Variable names cannot contain any of the following characters: \"" + InvalidCharacters + '\"');
                }
            }
        }

        private void CheckReserved(string name) {
            // A name is refused only when a reserved set exists, the name is currently present,
            // and it belongs to that set.
            if (ReservedNames != null && variables.ContainsKey(name) && ReservedNames.Contains(name)) {
                throw new ArgumentException("The variable name " + name + " is reserved.", name);
            }
        }

        public void SetVariable(string name, VariableValue value) {
            ValidateVariableName(name);
            CheckReserved(name);
            variables[name] = value;
        }

        public void SetVariable(string name, VariableGetter valueGetter) {
            ValidateVariableName(name);
            CheckReserved(name);
            variables[name] = new DelegateVariableValue(valueGetter);
        }

        public void SetVariable(string name, ContextVariableGetter valueGetter) {
            ValidateVariableName(name);
            CheckReserved(name);
            variables[name] = new DelegateContextVariableValue(valueGetter);
        }

        /// <summary>
        /// A reserved name throws; removing an absent name does nothing.
        /// </summary>
        public void RemoveVariable(string name) {
            CheckReserved(name);
            variables.Remove(name);
        }

        /// <summary>
        /// These Add overloads together with IEnumerable allow collection-initializer syntax, such
        /// as { { "x", 2.0 } }, with the same validation as SetVariable.
        /// </summary>
        public void Add(string name, VariableValue value) {
            SetVariable(name, value);
        }

        public void Add(string name, VariableGetter valueGetter) {
            SetVariable(name, valueGetter);
        }

        public void Add(string name, ContextVariableGetter valueGetter) {
            SetVariable(name, valueGetter);
        }

        /// <summary>
        /// Reserved globals survive on the shared instance; any other instance is emptied
        /// completely.
        /// </summary>
        public void Clear() {
            if (ReservedNames == null || ReservedNames.Count == 0) {
                variables.Clear();
                return;
            }

            // The keys are copied first because removing from a dictionary while enumerating it
            // throws.
            foreach (string name in new List<string>(variables.Keys)) {
                if (!ReservedNames.Contains(name)) {
                    variables.Remove(name);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public VariableValue GetVariable(string name) {
            VariableValue foundValue;
            variables.TryGetValue(name, out foundValue);
            return foundValue;
        }

        public bool HasVariable(string name) {
            return variables.ContainsKey(name);
        }

        public IEnumerator<KeyValuePair<string, VariableValue>> GetEnumerator() {
            return variables.GetEnumerator();
        }
    }
}
