// Part of the stand-in host: the JSON form of object states, used by drawing files and by
// transactions. Ids are written as handles of the database being read or written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class Json
    {
        [ThreadStatic] private static Database current;
        [ThreadStatic] private static HashSet<ObjectId> references;

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Culture = CultureInfo.InvariantCulture,
            Converters = { new IdConverter(), new Point3dConverter(), new Point2dConverter(), new VertexConverter(), new ColorConverter(), new StringEnumConverter() }
        });

        private static readonly Dictionary<string, Type> types = typeof(DBObject).Assembly.GetTypes()
            .Where(t => typeof(DBObject).IsAssignableFrom(t) && !t.IsAbstract).ToDictionary(t => t.Name);

        internal static Type TypeOf(string name)
        {
            return name != null && types.TryGetValue(name, out Type type) ? type : throw new Exception(ErrorStatus.WrongObjectType);
        }

        /// <summary>
        /// Handles are read and written against this database until the result is disposed.
        /// </summary>
        internal static IDisposable Reading(Database database)
        {
            return new Context(database);
        }

        internal static JObject State(object obj)
        {
            return JObject.FromObject(obj, Serializer);
        }

        internal static void Populate(object obj, JObject state)
        {
            using (JsonReader reader = state.CreateReader()) Serializer.Populate(reader, obj);
        }

        /// <summary>
        /// A new object of the same type with the same state, its ids read in the target database.
        /// </summary>
        internal static T Copy<T>(T obj, Database target) where T : class
        {
            JObject state;
            using (Reading((obj as DBObject)?.Database)) state = State(obj);
            T copy = (T)Activator.CreateInstance(obj.GetType(), true);
            using (Reading(target)) Populate(copy, state);
            return copy;
        }

        internal static HashSet<ObjectId> References(DBObject obj)
        {
            references = new HashSet<ObjectId>();
            using (Reading(obj.Database)) State(obj);
            HashSet<ObjectId> found = references;
            references = null;
            return found;
        }

        private sealed class Context : IDisposable
        {
            private readonly Database previous = current;

            internal Context(Database database)
            {
                current = database;
            }

            public void Dispose()
            {
                current = previous;
            }
        }

        private sealed class IdConverter : JsonConverter<ObjectId>
        {
            public override void WriteJson(JsonWriter writer, ObjectId value, JsonSerializer serializer)
            {
                if (value.IsNull || value.Database == null || value.Database != current)
                {
                    writer.WriteNull();
                    return;
                }
                references?.Add(value);
                writer.WriteValue(value.Handle.ToString());
            }

            public override ObjectId ReadJson(JsonReader reader, Type objectType, ObjectId existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                string handle = reader.Value as string;
                return handle == null || current == null ? ObjectId.Null : current.IdOfHandle(Convert.ToInt64(handle, 16));
            }
        }

        private static string Number(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads an array of numbers, which a state kept in memory holds as raw text.
        /// </summary>
        private static double[] Numbers(JsonReader reader)
        {
            JArray numbers = reader.TokenType == JsonToken.Raw ? JArray.Parse((string)reader.Value) : JArray.Load(reader);
            return numbers.Select(v => (double)v).ToArray();
        }

        private sealed class Point3dConverter : JsonConverter<Point3d>
        {
            public override void WriteJson(JsonWriter writer, Point3d value, JsonSerializer serializer)
            {
                writer.WriteRawValue("[" + Number(value.X) + "," + Number(value.Y) + "," + Number(value.Z) + "]");
            }

            public override Point3d ReadJson(JsonReader reader, Type objectType, Point3d existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                double[] v = Numbers(reader);
                return new Point3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
            }
        }

        private sealed class Point2dConverter : JsonConverter<Point2d>
        {
            public override void WriteJson(JsonWriter writer, Point2d value, JsonSerializer serializer)
            {
                writer.WriteRawValue("[" + Number(value.X) + "," + Number(value.Y) + "]");
            }

            public override Point2d ReadJson(JsonReader reader, Type objectType, Point2d existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                double[] v = Numbers(reader);
                return new Point2d(v[0], v[1]);
            }
        }

        /// <summary>
        /// A vertex is [x, y] or, on an arc, [x, y, bulge].
        /// </summary>
        private sealed class VertexConverter : JsonConverter<Vertex>
        {
            public override void WriteJson(JsonWriter writer, Vertex value, JsonSerializer serializer)
            {
                writer.WriteRawValue("[" + Number(value.Point.X) + "," + Number(value.Point.Y) + (value.Bulge != 0 ? "," + Number(value.Bulge) : "") + "]");
            }

            public override Vertex ReadJson(JsonReader reader, Type objectType, Vertex existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                double[] v = Numbers(reader);
                return new Vertex(new Point2d(v[0], v[1]), v.Length > 2 ? v[2] : 0);
            }
        }

        /// <summary>
        /// A colour is its colour index.
        /// </summary>
        private sealed class ColorConverter : JsonConverter<Color>
        {
            public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
            {
                writer.WriteValue(value.ColorIndex);
            }

            public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return reader.Value == null ? null : Color.FromColorIndex(ColorMethod.ByAci, Convert.ToInt16(reader.Value));
            }
        }
    }
}
