using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Welbevik.Archivar.Sage50.Auxiliary
{
	public class SimpleJsonResponseParser : Welbevik.Archivar.DataExtern.Webservice.IResponseParser
	{
		/// <summary>
		/// Needs the keys "code" and "content", else the code is WebserviceError; "code" must name a
		/// ResponseCodes member.
		/// </summary>
		public Archivar.DataExtern.Webservice.Response.CommandResponse<T> Parse<T>(string data)
		{
			var fields = ParseJson(data);
			var response = new Archivar.DataExtern.Webservice.Response.CommandResponse<T>();
			if (fields.ContainsKey("code") && fields.ContainsKey("content"))
			{
				if (Enum.TryParse(fields["code"].ToString(), out Archivar.DataExtern.Webservice.Response.ResponseCodes currentCode))
				{
					response.Code = currentCode;
					// Every parsed value is a string, so this cast works only when T is string or
					// object.
					response.Content = (T)fields["content"];
				}
				else
					response.Code = Archivar.DataExtern.Webservice.Response.ResponseCodes.WebserviceError;
			}
			else
				response.Code = Archivar.DataExtern.Webservice.Response.ResponseCodes.WebserviceError;
			return response;
		}

		private Dictionary<string, object> ParseJson(string json)
		{
			Dictionary<string, object> parsedDictionary = new Dictionary<string, object>();
			// Strips the spaces and line breaks around the object; those around keys and values go
			// with the trims below, and those inside string values stay.
			json = json.Trim();
			// Drops the first and last character, assumed to be the outer braces; an empty string
			// throws here.
			json = json.Substring(1, json.Length - 2);
			// Flat split on the commas outside quoted strings and on each pair's first colon: nested
			// objects or arrays split wrongly, and a duplicate key makes Add throw.
			var values = Regex.Split(json, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
			foreach (var value in values)
			{
				var splittedValue = value.Split(':', 2);
				// Keys are lower-cased, so lookups must use lower-case names such as "code" and
				// "content".
				var key = splittedValue[0]?.Trim()?.Trim('"')?.ToLower();
				var valueString = splittedValue[1]?.Trim()?.Trim('"');
				parsedDictionary.Add(key, valueString);
			}
			return parsedDictionary;
		}
	}
}
