/*
 * Builds the cabinet's hardware layer from a JSON file. initialize reads the file and keeps its
 * contents deserialised as halDefault. It then passes the file's root object, together with a
 * serialised override object, to loadHalFromJSON. The device properties have public setters for
 * the pieces that load produces.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using com.telbeno.common.billacceptor;
using com.telbeno.common.battery;
using com.telbeno.common.button;
using com.telbeno.common.clock;
using com.telbeno.common.door;
using com.telbeno.common.io;
using com.telbeno.common.log;
using com.telbeno.common.light;
using com.telbeno.common.storage;
using com.telbeno.common.ticketprinter;
using com.telbeno.common.hal;
using com.telbeno.common.events;
using com.telbeno.common.touchbar;
using com.telbeno.common.utils;

namespace com.telbeno.hardware
{
    public class SimpleCabinetHAL : HAL
    {
        private string profile;

        public IBillAcceptor billacceptor { get; set; }

        public ITicketPrinter ticketprinter { get; set; }

        public IBattery battery { get; set; }

        public IClock clock { get; set; }

        public IStorage storage { get; set; }

        public IDoorsInput doors { get; set; }

        public IPortInput ports { get; set; }

        public IButtonInput buttons { get; set; }

        public ILight lights { get; set; }
        
        public IPatternLight patternlights { get; set; }

        public IEvent events { get; set; }

        public ITouchBar touchbar { get; set; }

        /// <summary>
        /// Passes a fresh HALOverride with every field null, and no filter.
        /// </summary>
        public List<string> initialize(IOEventManager eventManager, string halFile)
        {
            return loadJSONFromStreamingAssets(eventManager, halFile, new HALOverride());
        }

        protected HALOverride halDefault;

        /// <summary>
        /// One field per device property, with the same names, so the file's keys and the
        /// override's keys line up.
        /// </summary>
        public class HALOverride
        {
            public HALInterfaceConfig buttons;
            public HALInterfaceConfig billacceptor;
            public HALInterfaceConfig ticketprinter;
            public HALInterfaceConfig battery;
            public HALInterfaceConfig clock;
            public HALInterfaceConfig storage;
            public HALInterfaceConfig doors;
            public HALInterfaceConfig ports;
            public HALInterfaceConfig lights;
            public HALInterfaceConfig patternlights;
            public HALInterfaceConfig events;
            public HALInterfaceConfig touchbar;
        }

        /// <summary>
        /// Parses the file once into a JsonNode and reuses that node for both halDefault and the
        /// load. node.AsObject() throws if the file's root is not a JSON object. Subclasses can
        /// override this to supply their own override or filter.
        /// </summary>
        protected virtual List<string> loadJSONFromStreamingAssets(IOEventManager eventManager, string halFile, HALOverride halOverride, string[] filter = null)
        {
            // halFile is read as a path as given, and the whole file is loaded into memory.
            string json = System.IO.File.ReadAllText(halFile);
            JsonNode node = System.Text.Json.JsonSerializer.Deserialize<JsonNode>(json, JsonUtils.COMMON_SERIALIZER_OPTIONS);

            halDefault = System.Text.Json.JsonSerializer.Deserialize<HALOverride>(node, JsonUtils.COMMON_SERIALIZER_OPTIONS);

            JsonNode nodeOverride = System.Text.Json.JsonSerializer.SerializeToNode(halOverride, JsonUtils.COMMON_SERIALIZER_OPTIONS);

            return loadHalFromJSON(eventManager, node.AsObject(), nodeOverride.AsObject(), filter);
        }

    }
}
