/*
 * Builds the game configuration from a parsed dictionary. It reads a revision, flattens the nested
 * "values" section into dot-joined variable names whose values are parsed as expressions, and
 * builds the item databases from their lists. Load() publishes these variables to the global
 * EvaluatorVariables and Unload() removes them again. GetValue reads design-console overrides
 * first and then the global context, so a variable defined here stays invisible to lookups until
 * Load() has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Config
{
	public class ConfigurationFile
	{
		private List<string> sortedKeys = null;
		private Dictionary<string, EvaluatorExpression> variables = new Dictionary<string, EvaluatorExpression>();

		protected ConfigurationFile(Dictionary<string, object> root)
        {
			LoadInternal(root);
		}

		public int Revision { get; private set; }

		public Dictionary<string, object> RawValues { get; private set; }

		public static ConfigurationFile Instance { get; protected internal set; }

		public InventoryItemDatabase Inventory { get; private set; }

		public ExpirableItemDatabase Expirables { get; private set; }

		public StoreItemDatabase Store { get; private set; }
		
		public InAppPurchaseDatabase InAppPurchases { get; private set; }
		
		public PromoCodeDatabase UniversalCodes { get; private set; }
		
		private void LoadInternal(Dictionary<string, object> root)
		{
			if (root == null)
			{
				Debug.LogError("No config file available for " + base.GetType().Name + ". Many things will not work correctly.");
			}

			this.Revision = root.GetValueType<int>("revision", 0);
			this.Load(root);
		}

		/// <summary>
		/// Loads the data from a dictionary. Called from LoadInternal. Can be
		/// overridden by subclasses to do extra loading.
		/// </summary>
		protected virtual void Load(Dictionary<string, object> root)
		{
			// A missing or non-dictionary "values" entry leaves RawValues null, so no variables
			// are defined, but the databases below are still built.
			this.RawValues = root.Get("values", (Dictionary<string, object>)null);
			if (this.RawValues == null)
			{
				Debug.LogError("Invalid configuration file. No value data.");
			}
			else
			{
				LoadValuesDict(RawValues);
			}

			this.Inventory = new InventoryItemDatabase(root.Get("inventory", (List<object>)null), this);
			this.Expirables = new ExpirableItemDatabase(root.Get("expirables", (List<object>)null), this);
			this.InAppPurchases = new InAppPurchaseDatabase(root.Get("iap", (List<object>)null), this);
			this.Store = new StoreItemDatabase(root.Get("store", (List<object>)null), this);
			this.UniversalCodes = new PromoCodeDatabase(root.Get("codes", (List<object>)null), this);
		}

		public static void SetDesignConsoleOverride(string variableName, double constantValue)
		{
			GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides[variableName] = constantValue;
		}

		public static bool HasDesignConsoleOverride(string variableName)
		{
			return GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.ContainsKey(variableName);
		}

		public static void RemoveDesignConsoleOverride(string variableName)
		{
			GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.Remove(variableName);
		}

		public virtual void Unload()
		{
			EvaluatorVariables context = EvaluatorVariables.Instance;
			// Only names parsed by this file are removed, so variables set in the global context
			// by other code are kept.
			foreach (string variableName in this.variables.Keys)
			{
				context.RemoveVariable(variableName);
			}
			this.Inventory.Unload();
			this.Store.Unload();
			this.InAppPurchases.Unload();
			this.UniversalCodes.Unload();
		}

		public virtual void Load()
		{
			EvaluatorVariables context = EvaluatorVariables.Instance;
			foreach (KeyValuePair<string, EvaluatorExpression> kvp in this.variables)
			{
				context.SetVariable(kvp.Key, kvp.Value);
			}
		}

		public IEnumerable<string> EnumerateSortedVariables
		{
			get
			{
				// The sorted list is built once on first access and reused on later calls.
				if (this.sortedKeys == null)
				{
					this.sortedKeys = new List<string>(this.variables.Keys);
					this.sortedKeys.Sort();
				}
				return this.sortedKeys;
			}
		}

		/// <summary>
		/// Virtual so that subclasses can take overrides from another source.
		/// </summary>
		protected virtual bool GetOverride(string variableName, out double overrideValue)
		{
			return GameplayConfigurationConstants.Instance.DesignConsoleValueOverrides.TryGetValue(variableName, out overrideValue);
		}

		/// <summary>
		/// Lookup order is override, then global context, then defaultValue; an override wins even
		/// when a context is passed.
		/// </summary>
		public double GetValue(string variableName, EvaluatorVariables context = null, double defaultValue = 0.0)
		{
			double overrideValue;
			if (GetOverride(variableName, out overrideValue))
			{
				return overrideValue;
			}

			var globalContext = EvaluatorVariables.Instance;
			if (!globalContext.HasVariable(variableName))
			{
				return defaultValue;
			}
			else {
				return globalContext.GetValue(variableName, ref context);
			}
		}

		public int GetIntValue(string variableName, EvaluatorVariables context = null, int defaultValue = 0)
		{
			// Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4.
			return (int)Math.Round(GetValue(variableName, context, (double)defaultValue));
		}
		
		public bool GetBoolValue(string variableName, EvaluatorVariables context = null, bool defaultValue = false)
		{
			// Any value that rounds to nonzero is true: 0.6 rounds to 1 and gives true, while 0.4
			// rounds to 0 and gives false.
			return GetIntValue(variableName, context, defaultValue ? 1 : 0) != 0;
		}
		
		public bool DefinesValue(string variableName)
		{
			// Checks only the variables parsed from this file, not overrides or the global
			// context.
			return (variables.ContainsKey(variableName));
		}

		/// <summary>
		/// Load data from a dictionary as defined by PropertyList.
		/// </summary>
		private void LoadValuesDict(Dictionary<string, object> values, string path = null)
		{
			foreach (KeyValuePair<string, object> kvp in values)
			{
				// A dot inside a key is rejected because dots separate nesting levels in the
				// flattened names.
				if (kvp.Key.Contains("."))
				{
					Debug.LogError("Invalid configuration file variable name: " + kvp.Key);
				}
				else if (kvp.Value is Dictionary<string, object>)
				{
					var dictVal = kvp.Value as Dictionary<string, object>;
					// For example, {"combat": {"damage": "5*2"}} recurses with path "combat." and
					// stores the variable "combat.damage".
					string newPath = path != null ? path + kvp.Key : kvp.Key;
					newPath += ".";
					LoadValuesDict(dictVal, newPath);
				}
				else
				{
					string key = path != null ? path + kvp.Key : kvp.Key;

					// Numbers and other leaf values are turned into invariant-culture strings, so
					// every leaf goes through the expression parser.
					var dataVal = StringUtil.ToStringInvariant(kvp.Value);
					var parsedExpression = ExpressionParser.ParseInfixToExpression(dataVal);
					if (parsedExpression != null)
					{
						// If two entries flatten to the same name, the later one replaces the
						// earlier.
						variables[key] = parsedExpression;
					}
					else
					{
						// An entry that fails to parse is logged and skipped, and loading
						// continues with the next entry.
						Debug.LogError("Couldn't parse expression: \"" + kvp.Value.ToString() + "\"");
					}
				}
			}
		}
	}
}
