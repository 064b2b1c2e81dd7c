// Stand-in for the file-analysis web service: answers the routes of the Valkyrie web-API library from in-memory state.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

using ValkyrieServer;

ValkyrieServerHost.Build(args).Run();

public static class ValkyrieServerHost
{
	/// <summary>
	/// Every POST /{route} reads the form (url-encoded or multipart) and answers JSON; GET /scan_details lists a scan.
	/// </summary>
	public static WebApplication Build(string[] args)
	{
		var app = WebApplication.CreateBuilder(args).Build();
		var state = new State();
		app.MapPost("/{route}", async (HttpRequest request, string route) =>
		{
			var form = await Form.Read(request);
			object answer;
			lock (state)
				answer = state.Handle(route, form);
			return answer == null ? Results.NotFound() : Results.Text(JsonConvert.SerializeObject(answer), "application/json");
		});
		app.MapGet("/scan_details", (HttpRequest request) =>
		{
			string html;
			lock (state)
				html = state.Details(request.Query["api_key"], request.Query["scan_id"]);
			return html == null ? Results.NotFound("No such scan") : Results.Content(html, "text/html");
		});
		return app;
	}
}

/// <summary>
/// Form fields of a request. Multipart parts may be split by a bare newline (the library writes Environment.NewLine)
/// and carry url-encoded values; the file_data part becomes File.
/// </summary>
public class Form
{
	public Dictionary<string, string> Fields = new Dictionary<string, string>();
	public byte[] File;
	public string this[string key] => Fields.TryGetValue(key, out var value) ? value : null;

	public static async Task<Form> Read(HttpRequest request)
	{
		var buffer = new MemoryStream();
		await request.Body.CopyToAsync(buffer);
		var body = Encoding.Latin1.GetString(buffer.ToArray());
		var form = new Form();
		var boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
		if (boundary.Length == 0)
		{
			foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				var at = pair.IndexOf('=');
				form.Fields[WebUtility.UrlDecode(at < 0 ? pair : pair[..at])] = at < 0 ? "" : WebUtility.UrlDecode(pair[(at + 1)..]);
			}
			return form;
		}
		foreach (var part in body.Split("--" + boundary))
		{
			int crlf = part.IndexOf("\r\n\r\n"), lf = part.IndexOf("\n\n");
			if (crlf < 0 && lf < 0)
				continue;
			var start = lf < 0 || (crlf >= 0 && crlf < lf) ? crlf + 4 : lf + 2;
			var value = part[start..];
			value = value.EndsWith("\r\n") ? value[..^2] : value.EndsWith('\n') ? value[..^1] : value;
			if (part[..start].Contains("filename="))
				form.File = Encoding.Latin1.GetBytes(value);
			else
				form.Fields[Regex.Match(part[..start], "; name=\"([^\"]*)\"").Groups[1].Value] = WebUtility.UrlDecode(value);
		}
		return form;
	}
}
