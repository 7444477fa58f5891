/*
 * Builds hardware abstraction objects from JSON configuration and manages them as a group.
 * loadHalFromJSON walks the profile's keys, optionally filtered, and takes an override node when
 * one is present. For each key it resolves the configured class, creates and initializes it with
 * its deserialized parameters, attaches it and stores it in the subclass property of the same
 * name. reset and dispose collect every HAL interface held in public properties, including arrays,
 * and reset or detach each one, logging failures without stopping. instantiateHalInterfaceFor
 * builds one interface by name directly from a JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.model;
using com.telbeno.common.storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonUtils = com.telbeno.common.utils.JsonUtils;
namespace com.telbeno.common.hal
{
    public abstract class HAL
    {
        public static bool appExited = false;
        private static readonly ILog logger = LoggerFactory.getLogger(typeof(HAL));

        /// <summary>
        /// Returns the keys that failed to configure; a key with no matching property is logged but
        /// not added to this list. A SecurityException aborts the whole load, while any other
        /// exception only marks its own key as failed and the loop goes on.
        /// </summary>
        public List<string> loadHalFromJSON(IOEventManager eventManager, JsonObject profileRoot, JsonObject overrideRoot,
            string[] filter = null)
        {
            List<string> failedHardware = new List<string>();

            var definedKeys = profileRoot.Select(p => p.Key);

            if (filter != null && filter.Length > 0)
            {
                // Keeps only profile keys that appear in filter; a null or empty filter loads
                // every key in the profile.
                definedKeys = definedKeys.Where(x => filter.Contains(x));
            }

            foreach (string key in definedKeys)
            {
                var overrideNode = overrideRoot[key];

                PropertyInfo property = this.GetType().GetProperty(key);

                try
                {
                    if (property != null)
                    {
                        var node = profileRoot[key];
                        // The override entry replaces the profile entry only when it exists and
                        // its text is non-empty; otherwise the profile's own node is used.
                        if (overrideNode != null && !string.IsNullOrEmpty(overrideNode.ToString()))
                        {
                            node = overrideNode;
                        }

                        HALInterfaceConfig halConfig = System.Text.Json.JsonSerializer.Deserialize<HALInterfaceConfig>(node, JsonUtils.COMMON_SERIALIZER_OPTIONS);

                        if (halConfig == null)
                        {
                            logger.ERROR(LogCategory.CORE_HAL, key, " does not have a config");
                            failedHardware.Add(key);
                            continue;
                        }

                        // Resolves the class name against every loaded assembly. An unresolved
                        // name gives null, the type.FullName call below then throws, and the
                        // general catch records the key as failed.
                        Type type = HalUtils.GetGlobalType(halConfig.clazz);

                        logger.DEBUG(LogCategory.CORE_HAL, "Configuring ", key, " -> implementation ",
                            type.FullName, " -> parameters ", JsonUtils.toJson(halConfig.parameters)
                        );
                        // The type needs a public parameterless constructor. The property is set
                        // only after initialize and attach succeed, so a failure partway leaves
                        // the property as it was.
                        HALInterface halInterface = (HALInterface) Activator.CreateInstance(type);
                        halInterface.initialize(eventManager,
                            System.Text.Json.JsonSerializer.Deserialize(halConfig.parameters, halInterface.configClass, JsonUtils.COMMON_SERIALIZER_OPTIONS)
                        );
                        halInterface.attach();
                        property.SetValue(this, halInterface);
                        logger.DEBUG(LogCategory.CORE_HAL, key, " initialized");
                    }
                    else
                    {
                        logger.ERROR(LogCategory.CORE_HAL, key, " not found");
                    }
                }
                catch (SecurityException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    logger.ERROR(LogCategory.CORE_HAL, key, " not initialized correctly");
                    logger.EXCEPTION(LogCategory.CORE_HAL, e);

                    failedHardware.Add(key);
                }
            }

            return failedHardware;
        }

        /// <summary>
        /// Collects non-null HAL interfaces from public properties, both single values and arrays,
        /// in the order reflection returns the properties; null array entries are skipped.
        /// </summary>
        List<HALInterface> hallInterfaces()
        {
            List<HALInterface> list = new List<HALInterface>();
            foreach (PropertyInfo prop in this.GetType().GetProperties())
            {
                object value = prop.GetValue(this);
                if (value is HALInterface && value != null)
                {
                    list.Add((HALInterface)value);
                }
                else if (value is HALInterface[])
                {
                    foreach (HALInterface entry in (HALInterface[])value)
                    {
                        if (entry != null)
                        {
                            list.Add(entry);
                        }
                    }
                }

            }

            return list;
        }

        /// <summary>
        /// Each interface is reset independently; one that throws is logged and the rest still run.
        /// </summary>
        public void reset()
        {
            foreach (HALInterface halInterface in hallInterfaces())
            {
                try
                {
                    halInterface.reset();
                }
                catch (Exception e)
                {
                    logger.ERROR(LogCategory.CORE_HAL, "failed to reset ", halInterface.GetType());
                    logger.EXCEPTION(LogCategory.CORE_HAL, e);
                }
            }
        }

        /// <summary>
        /// Detaches every collected interface, passing waitForDispose through; a failure is logged
        /// for that interface and does not stop the loop.
        /// </summary>
        public void dispose(bool waitForDispose = false)
        {
            foreach (HALInterface halInterface in hallInterfaces())
            {
                logger.DEBUG(LogCategory.CORE_HAL, "(disposing) ", halInterface.GetType());
                try
                {
                    halInterface.detach(waitForDispose);
                }
                catch (Exception e)
                {
                    logger.ERROR(LogCategory.CORE_HAL, "failed to dispose ", halInterface.GetType());
                    logger.EXCEPTION(LogCategory.CORE_HAL, e);
                }
            }
        }

        /// <summary>
        /// Returns null when no top-level key equals targetName with a case-sensitive match; only
        /// the first match is built. Unlike loadHalFromJSON, the class is resolved with
        /// Type.GetType and nothing is caught, so an unresolvable class name or a failing
        /// initialize throws to the caller.
        /// </summary>
        public static HALInterface instantiateHalInterfaceFor(string targetName, string halFile,
            IOEventManager eventManager)
        {
            HALInterface hal = null;
            using (StreamReader sr = File.OpenText(halFile))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    JObject hardware = JObject.Load(reader);

                    foreach (JProperty child in hardware.Properties())
                    {
                        string key = child.Name;
                        if (targetName.Equals(key))
                        {
                            HALInterfaceConfig halConfig = System.Text.Json.JsonSerializer.Deserialize<HALInterfaceConfig>(child.Value.ToString(), JsonUtils.COMMON_SERIALIZER_OPTIONS);
                            Type type = Type.GetType(halConfig.clazz);
                            logger.DEBUG(LogCategory.CORE_HAL,
                                $"Configuring {key} -> implementation {type.FullName} -> parameters {JsonUtils.toJson(halConfig.parameters)}");
                            hal = (HALInterface)Activator.CreateInstance(type);
                            hal.initialize(eventManager, System.Text.Json.JsonSerializer.Deserialize(halConfig.parameters, hal.configClass, JsonUtils.COMMON_SERIALIZER_OPTIONS));
                            hal.attach();
                            logger.DEBUG(LogCategory.CORE_HAL, $"{key} initialized");
                            break;
                        }
                    }
                }
            }

            return hal;
        }
    }
}
