/*
 * Converts between JSON text and objects with System.Text.Json and reads webservice replies into
 * CommandResponse<T>. ParseResponse first reads the whole reply at once through DeserializeJson.
 * If that throws, it reads the "code" and "content" fields on their own, so a reply whose content
 * does not fit T can still give its code. ParseResponse logs failures instead of throwing them.
 */
using Welbevik.Archivar;
using Welbevik.Archivar.DataExtern.Webservice.Response;
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Archivar.DataExtern
{
    public static class JsonHelper
    {
        public static CommandResponse<T> ParseResponse<T>(string responseString, IExceptionUtility exceptionUtility)
        {
            try
            {
                return DeserializeJson<CommandResponse<T>>(responseString);
            }
            catch(Exception ex)
            {
                // A null exceptionUtility only skips logging; the field-by-field attempt below
                // still runs.
                exceptionUtility?.LogException(ex, "JsonHelper.GetResponse");
            }
            // The fallback starts as RequestFailed, so a reply that is not JSON or has no integer
            // "code" comes back as RequestFailed with Content left at its default.
            var commandResponse = new CommandResponse<T>();
            commandResponse.Code = ResponseCodes.RequestFailed;
            try
            {
                JsonNode jsonNode = JsonNode.Parse(responseString);
                // Code is set before content is read, so a valid code with unreadable content
                // returns that code and a default Content.
                commandResponse.Code = (ResponseCodes)jsonNode["code"].GetValue<int>();
                commandResponse.Content = DeserializeJson<T>(jsonNode["content"].ToJsonString());
            }
            catch(Exception ex)
            {
                // Here the context passed to the logger is the current user name instead of a
                // method tag.
                exceptionUtility?.LogException(ex, Environment.UserName);
            }
            return commandResponse;
        }
        public static T DeserializeJson<T>(string jsonString)
        {
            // Names match case-insensitively and numbers may arrive as strings, so {"code":"2"}
            // fills an int property with 2. The options are built anew on each call.
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Encoder = JavaScriptEncoder.Default,
                NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.WriteAsString
            };
            return JsonSerializer.Deserialize<T>(jsonString, options);
        }
        public static string SerializeJson<T>(T data)
        {
            // Numbers are written as JSON numbers, because AllowReadingFromString only affects
            // reading.
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                Encoder = JavaScriptEncoder.Default,
                NumberHandling = JsonNumberHandling.AllowReadingFromString
            };
            return JsonSerializer.Serialize<T>(data, options);
        }
        public static string SerializeJsonObject(JsonObject data)
        {
            // Writes the JsonObject with indentation, not with the options used by SerializeJson.
            return data.ToJsonString(new JsonSerializerOptions()
            {
                WriteIndented = true
            });
        }
    }
}
