/*
 * Keeps one table of typed dynamic properties keyed by parameter id, builds them from UI control
 * configurations, and keeps them in step with values read from a device or imported from a
 * configuration. GenerateProperty chooses a property class from the control's parameter type,
 * seeds it with its default, stores it, and registers its Value with the messenger under the same
 * id. A numeric control can take its minimum or maximum from another parameter; such a link waits
 * in a pending map until the source property exists, and is then attached to it. Incoming values
 * are applied in three passes: reset, apply, then apply again. The _loadedFromDevice flag decides
 * whether ResolveChanges reports every property or only the modified ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FMB.Portation;
using Microsoft.Threading.Tasks;
using log4net;
using SerialPortWrapper.Response;
using Jalterex.Firmware;
using Jalterex.Functional;
using Jalterex.WPF.Base;
using UI.Core.Conventions;
using UI.Core.Config;
using UI.Core.EventMessenger;
using UI.Core.Factory.DynamicProperties;
using UI.Core.Tools;
using UI.Core.Validation;
using UI.Core.Workflows;

namespace UI.Core.Factory
{
    public sealed class PropertyVault
    {
        /// <summary>
        /// The logger is named after the declaring type, so its output is grouped under this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays false until UpdateVault or UpdatePropertyVaultWithNewValues runs, and Clear sets
        /// it back. While it is false, ResolveChanges reports every property and ignores
        /// WasModified.
        /// </summary>
        private bool _loadedFromDevice;
        private static PropertyVault _default;
        private static readonly object Lock = new object();
        /// <summary>
        /// Holds pending min/max links keyed by the source parameter id; each value is a multicast
        /// delegate that receives the source's value. An entry stays here only until a property
        /// with that id exists in DynamicProperties, and is then handed over.
        /// </summary>
        private readonly Dictionary<int, Action<object>> _dependencies;

        /// <summary>
        /// Uses boxed int parameter ids as keys. The Hashtable indexer returns null for a missing
        /// key, so each lookup below that uses as yields null instead of throwing.
        /// </summary>
        public Hashtable DynamicProperties { get; private set; }

        public static PropertyVault Default
        {
            get
            {
                // Double-checked locking means the lock is taken only while no instance exists
                // yet. The second null check inside the lock stops two racing threads from each
                // assigning a new vault.
                if (_default == null)
                {
                    lock (Lock)
                    {
                        if (_default == null)
                        {
                            _default = new PropertyVault();
                        }
                    }
                }
                return _default;
            }
        }

        /// <summary>
        /// The constructor is public, so callers can also make vaults that are separate from
        /// Default.
        /// </summary>
        public PropertyVault()
        {
            _dependencies = new Dictionary<int, Action<object>>();
            DynamicProperties = new Hashtable();

        }

        public void Clear()
        {
            // After this, ResolveChanges reports every property again, because the loaded flag is
            // reset as well.
            DynamicProperties.Clear();
            _dependencies.Clear();
            _loadedFromDevice = false;
        }

        // Controls that name the same min or max parameter each follow it.
        private void AddDependency(int parameterId, Action<object> dependency)
        {
            // When no entry exists, TryGetValue leaves dependencies null, and null + dependency
            // yields just the new delegate; otherwise the new action is appended to the existing
            // chain.
            _dependencies.TryGetValue(parameterId, out var dependencies);
            _dependencies[parameterId] = dependencies + dependency;
        }

        /// <summary>
        /// Generates dynamic properties of property vault
        /// </summary>
        /// <param name="uiControl">UI Item configurations</param>
        /// <returns> Created or existing property, or null if no type match found </returns>
        public DynamicPropertyBase GenerateProperty(UiControl uiControl)
        {
            // If the id is already in the table, the existing property comes back unchanged
            // whatever the new control's type or limits are. This return sits before the try, so
            // the pending-link pass in the finally block does not run for it.
            var existingProperty = DynamicProperties[uiControl.ParameterId] as DynamicPropertyBase;
            if (existingProperty != null)
            {
                return existingProperty;
            }

            DynamicPropertyBase addedProperty;
            try
            {
                // A null ParameterType becomes an empty string, matches no case, and the method
                // returns null. Matching ignores case, so "Int16" and "int16" select the same
                // branch.
                switch ((uiControl.ParameterType ?? string.Empty).ToLowerInvariant())
                {
                    case "object":
                        {
                            var item = new ObjectDynamicProperty
                            {
                                Id = uiControl.ParameterId,
                                Value = uiControl.Default,
                                DefaultValue = uiControl.Default,
                            };

                            // Resetting and then committing makes the default the committed
                            // starting value before the property is exposed.
                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);
                            // The messenger tracks the property's Value under its parameter id, so
                            // other parts of the program can address it by that id.
                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);
                            
                            return item;
                        }

                    // Four parameter types share one string property, whose length is limited by
                    // TextMaxLength.
                    case "mac":
                    case "pin":
                    case "string":
                    case "lls":
                        {
                            var item = new StringDynamicProperty(uiControl.Default, uiControl.TextMaxLength)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            // A string that backs a list control is stored and returned, but it is
                            // not registered with the messenger.
                            if (uiControl.DetectedControlType != ControlType.List)
                            {
                                Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);
                            }


                            return item;
                        }
                    case "byte":
                        {
                            var item = new ByteDynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            // A MinId or MaxId of 0 means the limit is fixed and is not linked to
                            // another parameter.
                            if (uiControl.MinId != 0)
                            {
                                // The value arrives as object, so (byte)x unboxes it and works
                                // only when it is a boxed byte.
                                AddDependency(uiControl.MinId, x => item.MinValue = (byte)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                AddDependency(uiControl.MaxId, x =>
                                    {
                                        // The configured Max, when positive, acts as a ceiling on
                                        // the linked value. For example, Max 100 with incoming 250
                                        // gives MaxValue 100, incoming 50 gives 50, and Max 0
                                        // passes the incoming value through as it is.
                                        var max = (byte) uiControl.Max;
                                        item.MaxValue = max > 0 && max < (byte) x ? max : (byte) x;
                                    });
                            }
                            
                            // Registration comes after the links are recorded. The links
                            // themselves are attached in the finally block once their source
                            // properties exist.
                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);
                            
                            return item;
                        }

                    case "int16":
                        {
                            var item = new Int16DynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                // Same linking as the byte branch: the source's value, unboxed as
                                // short, becomes the minimum.
                                AddDependency(uiControl.MinId, x => item.MinValue = (short)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                AddDependency(uiControl.MaxId, x =>
                                    {
                                        var max = (short)uiControl.Max;
                                        // Same ceiling rule as the byte branch, in short
                                        // arithmetic: a positive configured Max below the incoming
                                        // value wins.
                                        item.MaxValue = max > 0 && max < (short) x ? max : (short) x;
                                    });
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }

                    case "uint16":
                        {
                            var item = new UInt16DynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                // The incoming value must be a boxed ushort for this unboxing cast
                                // to succeed.
                                AddDependency(uiControl.MinId, x => item.MinValue = (ushort)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                AddDependency(uiControl.MaxId, x =>
                                {
                                    var max = (ushort)uiControl.Max;
                                    // Same ceiling rule: for example, Max 1000 with incoming 4000
                                    // gives 1000, while Max 0 takes the incoming value.
                                    item.MaxValue = max > 0 && max < (ushort)x ? max : (ushort)x;
                                });
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }

                    case "int32":
                        {
                            var item = new Int32DynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                AddDependency(uiControl.MinId, x => item.MinValue = (int)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                AddDependency(uiControl.MaxId, x =>
                                {
                                    var max = (int)uiControl.Max;
                                    // Because Max is tested with > 0, a zero or negative
                                    // configured Max is ignored and the linked value is used
                                    // directly.
                                    item.MaxValue = max > 0 && max < (int)x ? max : (int)x;
                                });
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }

                    case "uint32":
                        {
                            var item = new UInt32DynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                AddDependency(uiControl.MinId, x => item.MinValue = (uint)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                AddDependency(uiControl.MaxId, x =>
                                {
                                    var max = (uint)uiControl.Max;
                                    // Same ceiling rule in uint; a configured Max of 0 lets the
                                    // linked value through unchanged.
                                    item.MaxValue = max > 0 && max < (uint)x ? max : (uint)x;
                                });
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }

                    case "int64":
                        {
                            var item = new Int64DynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                AddDependency(uiControl.MinId, x => item.MinValue = (long)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                AddDependency(uiControl.MaxId, x =>
                                {
                                    var max = (long)uiControl.Max;
                                    // Same ceiling rule in long arithmetic.
                                    item.MaxValue = max > 0 && max < (long)x ? max : (long)x;
                                });
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }


                    case "uint64":
                        {
                            var item = new UInt64DynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                AddDependency(uiControl.MinId, x => item.MinValue = (ulong)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                AddDependency(uiControl.MaxId, x =>
                                {
                                    var max = (ulong)uiControl.Max;
                                    // Same ceiling rule in ulong arithmetic.
                                    item.MaxValue = max > 0 && max < (ulong)x ? max : (ulong)x;
                                });
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }

                    case "float":
                        {
                            var item = new FloatDynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                AddDependency(uiControl.MinId, x => item.MinValue = (float)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                // Unlike the integer branches, the float maximum takes the linked
                                // value directly, with no ceiling from the configured Max.
                                AddDependency(uiControl.MaxId, x => item.MaxValue = (float)x);
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }

                    case "double":
                        {
                            var item = new DoubleDynamicProperty(uiControl.Default, uiControl.Increment, uiControl.Min, uiControl.Max)
                            {
                                Id = uiControl.ParameterId
                            };

                            item.ResetToDefault();
                            item.Commit();

                            DynamicProperties.Add(uiControl.ParameterId, item);

                            if (uiControl.MinId != 0)
                            {
                                AddDependency(uiControl.MinId, x => item.MinValue = (double)x);
                            }

                            if (uiControl.MaxId != 0)
                            {
                                // As with float, the linked value becomes the maximum with no
                                // configured-Max ceiling.
                                AddDependency(uiControl.MaxId, x => item.MaxValue = (double)x);
                            }

                            Messenger.Instance.Register(item, x => x.Value, uiControl.ParameterId);

                            return item;
                        }
                    default:
                        // For an unknown type nothing is stored. The finally block still runs, so
                        // links recorded by earlier calls can still be resolved.
                        return null;
                }
            }
            finally
            {
                // Add dependencies
                var found = new List<int>();
                // This runs after every branch, including the null return and any exception. It
                // resolves links from earlier calls whose source was just created, and links made
                // in this call whose source already existed.
                foreach (var dependency in _dependencies)
                {
                    var dynamicProperty = DynamicProperties[dependency.Key] as DynamicPropertyBase;
                    if (dynamicProperty != null)
                    {
                        // The whole delegate chain for this source id is handed to its property at
                        // once, so every waiting control is attached together.
                        dynamicProperty.AddDependency(dependency.Value);
                        // Keys are collected first and removed afterwards, because removing
                        // entries from a Dictionary while enumerating it throws.
                        found.Add(dependency.Key);
                    }
                }

                // Remove resolved
                foreach (var item in found)
                {
                    // Ids whose source property does not exist yet stay pending for a later
                    // GenerateProperty call.
                    _dependencies.Remove(item);
                }
            }
        }

        /// <summary>
        /// Generates dynamic properties of property vault
        /// </summary>
        /// <param name="parameterId"></param>
        /// <param name="uiControl"></param>
        /// <param name="defaultValue"></param>
        public DynamicPropertyBase GenerateProperty(int parameterId, UiControl uiControl, object defaultValue)
        {
            // This overwrites ParameterId on the caller's control object, so the same UiControl
            // then refers to this id.
            uiControl.ParameterId = parameterId;
            var property = GenerateProperty(uiControl);

            // Null means the parameter type matched no branch, so there is nothing to reset.
            if (property == null) return null;

            // Reset default values
            if (string.IsNullOrEmpty(uiControl.Default))
            {
                // This also runs when GenerateProperty returned an existing property, so that
                // property is reset to defaultValue and committed again. A non-empty Default in
                // the configuration takes precedence, and defaultValue is then not used.
                property.ResetToDefault(defaultValue);
                property.Commit();
            }

            return property;
        }

        /// <summary>
        /// Gets all dynamic properties in vault and collects a dictionary with changed
        /// properity ids and values
        /// </summary>
        /// <returns></returns>
        public Result<Dictionary<int, object>> ResolveChanges()
        {
            var changed = new Dictionary<int, object>();
            // Enumeration follows the Hashtable's order, which is not the order in which
            // properties were added.
            foreach (DictionaryEntry entry in DynamicProperties)
            {
                var prop = entry.Value as DynamicPropertyBase;

                // Prop is a known property
                if (prop != null)
                {
                    // If vault was never loaded from device
                    // all the properties have to be checked
                    if (!_loadedFromDevice || (_loadedFromDevice && prop.WasModified))
                    {
                        var value = prop.GetValue();
                        Log.DebugFormat("{0} changed to {1}", prop.Id, value);
                        // The key is prop.Id rather than the table key, and the method always
                        // returns success.
                        changed.Add(prop.Id, value);
                    }
                }
            }

            return Result.Ok(changed);
        }

        /// <summary>
        /// Updates property vault with incoming dictionary
        /// </summary>
        /// <param name="propertyValues">New property ids and values</param>
        /// <returns>Result</returns>
        public Result UpdateVault(Dictionary<int, object> propertyValues)
        {
            // Commit properties
            foreach (KeyValuePair<int, object> entry in propertyValues)
            {
                // Ids with no matching property are skipped silently.
                var item = DynamicProperties[entry.Key] as DynamicPropertyBase;

                if (item != null)
                {
                    item.CommitValue(entry.Value);
                }
            }

            // The flag is set even when the dictionary is empty, so later ResolveChanges calls
            // report only modified properties.
            _loadedFromDevice = true;
            return Result.Ok();
        }

        public async Task<Result> UpdatePropertyVaultWithNewValues(
            IEnumerable<ResponseValue> parameters)
        {
            var result = Result.Ok();

            // First reset properties to default to avoid dependency (min, max) validation issues
            var resolvedParameters = parameters.ToList();
            foreach (var entry in resolvedParameters)
            {
                // Table keys are boxed ints, and a boxed key of another numeric type would not
                // match them, so each key is converted to int first.
                var item = DynamicProperties[Convert.ToInt32(entry.Key)] as DynamicPropertyBase;
                if (item != null)
                {
                    item.ResetToDefault();
                }
            }

            // Commit properties
            foreach (var entry in resolvedParameters)
            {
                var item = DynamicProperties[Convert.ToInt32(entry.Key)] as DynamicPropertyBase;
                if (item != null)
                {
                    // A committed value can be the min or max source for another property through
                    // the links set up in GenerateProperty.
                    item.CommitValue(entry.Value);
                }
            }

            // Update properties because new values can affect validation
            foreach (var entry in resolvedParameters)
            {
                var item = DynamicProperties[Convert.ToInt32(entry.Key)] as DynamicPropertyBase;
                if (item != null)
                {
                    // The second pass applies each value again, so a value that came early in the
                    // list is applied once more after limits set by values later in the list are
                    // in place.
                    item.CommitValue(entry.Value);
                }
            }
            _loadedFromDevice = true;
            // The work is synchronous; the result is wrapped in a completed task and is always Ok.
            return await TaskEx.FromResult(result);
        }

        /// <summary>
        /// Applies imported configuration items with the same reset, apply, apply-again order, but
        /// through UpdateValue rather than CommitValue. It leaves the loaded flag unchanged.
        /// </summary>
        public Result SetProperties(ConfigurationPortation portation)
        {
            var result = Result.Ok();

            // Reset properties to default to avoid dependency (min, max) validation issues
            foreach (var item in portation.ConfigurationPortationItems)
            {
                var dynamicProperty = DynamicProperties[item.Id] as DynamicPropertyBase;
                if (dynamicProperty != null)
                {
                    // Resetting every target first means limits left over from earlier values do
                    // not reject the imported ones.
                    dynamicProperty.ResetToDefault();
                }
            }

            // Commit properties
            foreach (var item in portation.ConfigurationPortationItems)
            {
                var setting = DynamicProperties[item.Id] as DynamicPropertyBase;
                if (setting != null)
                {
                    // Ids not present in the vault are skipped without affecting the result.
                    setting.UpdateValue(item.Value);
                }
            }

            // Update properties because new values can affect validation
            foreach (var item in portation.ConfigurationPortationItems)
            {
                var setting = DynamicProperties[item.Id] as DynamicPropertyBase;
                if (setting != null)
                {
                    setting.UpdateValue(item.Value);
                }
            }

            // No step changes result, so this method always returns success.
            return result;
        }

        /// <summary>
        /// Returns every property's current value regardless of WasModified or the loaded flag,
        /// unlike ResolveChanges.
        /// </summary>
        public Result<Dictionary<int, object>> GetCurrentValues()
        {
            var values = new Dictionary<int, object>();
            foreach (DictionaryEntry entry in DynamicProperties)
            {
                var prop = entry.Value as DynamicPropertyBase;
                if (prop != null)
                {
                    values.Add(prop.Id, prop.GetValue());
                }
            }

            return Result.Ok(values);
        }
    }
}
