/*
 * Converts CommandRoot packets to and from JSON with Newtonsoft.Json. Each command, response and
 * event is written as its own properties plus a leading "Type" tag holding its message name. On
 * reading, that tag is looked up as a class name in the loaded assemblies. An inner serializer
 * without the message converters handles message bodies. An unknown command name turns into a
 * placeholder command, while an unknown response or event name makes the whole read fail.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON
{
    /// <summary>
    /// Writes a <see cref="CommandRoot"/> as JSON. Each command, response and event is an object whose "Type" property names
    /// its class; enums are written by name and a <see cref="Uuid"/> as its GUID text.
    /// A command whose type is not known here is read as a command of that name that nothing listens to.
    /// </summary>
    public class RemoteCommunicationJsonSerializer : IRemoteCommunicationSerializer
    {
        private const string TypeProperty = "Type";

        private readonly JsonSerializerSettings _settings;

        public RemoteCommunicationJsonSerializer()
        {
            // The body serializer has only the enum and Uuid converters; with the message
            // converters too, JObject.FromObject in WriteJson would call back into the same
            // converter for the same object and never end.
            var bodySerializer = JsonSerializer.Create(CreateSettings());

            _settings = CreateSettings();
            // An unrecognized command keeps its wire name and its Id when "Id" parses as a Guid
            // (otherwise an empty Guid), so the router can still queue it and send an error
            // response under that Id.
            _settings.Converters.Add(new MessageConverter<CommandBase>(bodySerializer, c => c.CommandType.Name, (name, o) => new UnknownCommand(name) { Id = Guid.TryParse(o.Value<string>(nameof(CommandBase.Id)), out var id) ? id : Guid.Empty }));
            // Responses and events get no placeholder: an unknown name throws, and the whole
            // packet fails.
            _settings.Converters.Add(new MessageConverter<ResponseBase>(bodySerializer, r => r.GetType().Name, null));
            _settings.Converters.Add(new MessageConverter<EventBase>(bodySerializer, e => e.EventType.Name, null));
        }

        public string Serialize(CommandRoot commandRoot, bool formatIndented = false)
        {
            return JsonConvert.SerializeObject(commandRoot, formatIndented ? Formatting.Indented : Formatting.None, _settings);
        }

        public CommandRoot Deserialize(string data)
        {
            return JsonConvert.DeserializeObject<CommandRoot>(data, _settings);
        }

        private static JsonSerializerSettings CreateSettings()
        {
            // Replace makes reading assign fresh objects instead of filling the defaults set by
            // constructors, such as CommandRoot's empty arrays or the Parameters objects of
            // commands.
            var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new UuidConverter());
            return settings;
        }

        private sealed class UuidConverter : JsonConverter<Uuid>
        {
            public override void WriteJson(JsonWriter writer, Uuid value, JsonSerializer serializer)
            {
                writer.WriteValue(value.Value.ToString());
            }

            public override Uuid ReadJson(JsonReader reader, Type objectType, Uuid existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                // Expects a string token; a null value or non-Guid text throws, which fails the
                // whole packet.
                return new Uuid(Guid.Parse((string)reader.Value));
            }
        }

        /// <summary>
        /// Reads and writes the messages that stand in a list of <typeparamref name="TBase"/>, naming their class.
        /// </summary>
        private sealed class MessageConverter<TBase> : JsonConverter where TBase : class
        {
            private readonly JsonSerializer _bodySerializer;
            private readonly Func<TBase, string> _nameOf;
            private readonly Func<string, JObject, TBase> _createUnknown;
            /// <summary>
            /// Only successful lookups are cached, so an unknown name is searched for again on
            /// every read, and a type from an assembly loaded later can still be found.
            /// </summary>
            private readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();

            public MessageConverter(JsonSerializer bodySerializer, Func<TBase, string> nameOf, Func<string, JObject, TBase> createUnknown)
            {
                _bodySerializer = bodySerializer;
                _nameOf = nameOf;
                _createUnknown = createUnknown;
            }

            /// <summary>
            /// Matches the base type and every subclass, so each list element typed as the base
            /// passes through here.
            /// </summary>
            public override bool CanConvert(Type objectType) => typeof(TBase).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var message = (TBase)value;
                var body = JObject.FromObject(message, _bodySerializer);
                // The tag is written first, e.g. {"Type":"ReadCharacteristicCommand","Id":...};
                // CommandType itself is JsonIgnore and never written as a property.
                body.AddFirst(new JProperty(TypeProperty, _nameOf(message)));
                body.WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                var body = JObject.Load(reader);
                var name = body.Value<string>(TypeProperty);
                body.Remove(TypeProperty);

                // A missing tag gives a null name: a command then becomes a placeholder named "(no
                // type)", and a response or event throws. The tag lookup is case-sensitive, so
                // "type" is not recognized.
                var type = name == null ? null : FindType(name);
                if (type != null)
                    return body.ToObject(type, _bodySerializer);

                if (_createUnknown != null)
                    return _createUnknown(name, body);

                throw new JsonSerializationException($"Unknown {typeof(TBase).Name} type '{name}'");
            }

            private Type FindType(string name)
            {
                // Types match on simple class name only and the first match wins, so two message
                // classes with the same name in different namespaces cannot be told apart.
                if (_types.TryGetValue(name, out var type))
                    return type;

                // Messages may be declared by add-ons too: look through every assembly loaded so far.
                type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a =>
                    {
                        // An assembly that fails to load some types still offers the types that
                        // did load.
                        try { return a.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                    })
                    .FirstOrDefault(t => t.Name == name && !t.IsAbstract && t != typeof(UnknownCommand) && typeof(TBase).IsAssignableFrom(t));

                if (type != null)
                    _types[name] = type;
                return type;
            }
        }

        /// <summary>
        /// A command of a type not known here: no listener takes it, so it is answered with an error.
        /// </summary>
        private sealed class UnknownCommand : CommandBase
        {
            private readonly string _name;

            public UnknownCommand(string name)
            {
                // A command read without a "Type" gets this name, which then shows in logs and
                // error texts.
                _name = name ?? "(no type)";
            }

            /// <summary>
            /// Reports the name that was received, not the class name, so writing the command back
            /// out reproduces its original tag.
            /// </summary>
            public override MessageType CommandType => new MessageType(_name, MessageOwner.Ble);
        }
    }
}
