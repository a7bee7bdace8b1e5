// Stand-in for the game's servers on 127.0.0.1, over one folder:
//   GET /client_api/GetAgentConfig.php  the router: a package <name>_<version>.apk|.ipa newer than apkVersion
//                                       gives 301, else patches <name>_<version>.zip newer than resVersion give
//                                       302, else 200; each answer carries srcIp and the facts of agent.json
//   GET /<file>                         the download host: the file, from "Range: bytes=N-" with 206
//   POST                                the log server: the body appended as one line to lose.log
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public static class GameServer
{
    public static HttpListener Start(string folder, int port, int kbPerSecond = 0)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(delegate()
        {
            while (listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = listener.GetContext();
                    Task.Run(() => Handle(folder, kbPerSecond, context));
                }
                catch (HttpListenerException)
                {
                    return;
                }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Handle(string folder, int kbPerSecond, HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        Console.WriteLine(request.HttpMethod + " " + request.RawUrl + " " + request.Headers["Range"]);
        try
        {
            if (request.HttpMethod == "POST")
            {
                string body = new StreamReader(request.InputStream).ReadToEnd().Replace("\n", " ");
                lock (typeof(GameServer))
                {
                    File.AppendAllText(Path.Combine(folder, "lose.log"), body + "\n");
                }
                Console.WriteLine(body);
                Reply(response, "{\"code\":200}");
            }
            else if (request.Url.AbsolutePath == "/client_api/GetAgentConfig.php")
            {
                Reply(response, AgentConfig(folder, request));
            }
            else
            {
                SendFile(Path.Combine(folder, Path.GetFileName(request.Url.AbsolutePath)), request, response, kbPerSecond);
            }
        }
        catch (Exception e) when (e is IOException || e is HttpListenerException)
        {
            // the client went away before the whole answer was sent
        }
        finally
        {
            try { response.Close(); } catch (Exception) { }
        }
    }

    private static string AgentConfig(string folder, HttpListenerRequest request)
    {
        Dictionary<string, object> answer = JsonSerializer.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(folder, "agent.json")));
        answer["srcIp"] = request.RemoteEndPoint.Address.ToString();
        string host = "http://" + request.Url.Authority + "/";
        var files = Directory.GetFiles(folder)
            .Select(path => new { path, match = Regex.Match(Path.GetFileName(path), @"^.+_(\d+)\.(apk|ipa|zip)$") })
            .Where(f => f.match.Success)
            .Select(f => new { f.path, name = Path.GetFileName(f.path), version = int.Parse(f.match.Groups[1].Value), zip = f.match.Groups[2].Value == "zip" })
            .OrderBy(f => f.version)
            .ToList();
        var app = files.LastOrDefault(f => !f.zip && f.version > int.Parse(request.QueryString["apkVersion"]));
        var patches = files.Where(f => f.zip && f.version > int.Parse(request.QueryString["resVersion"])).ToList();
        if (app != null)
        {
            answer["code"] = 301;
            answer["newPacket"] = host + app.name + "?v=" + app.version;
            answer["size"] = new FileInfo(app.path).Length;
            answer["sign"] = Md5(app.path);
        }
        else if (patches.Count > 0)
        {
            answer["code"] = 302;
            answer["UpdateList"] = patches.Select(f => new { url = host + f.name, sign = Md5(f.path), size = new FileInfo(f.path).Length, f.version });
        }
        else
        {
            answer["code"] = 200;
        }
        return JsonSerializer.Serialize(answer);
    }

    private static string Md5(string path)
    {
        using (FileStream stream = File.OpenRead(path))
        {
            return Convert.ToHexStringLower(MD5.HashData(stream));
        }
    }

    private static void SendFile(string path, HttpListenerRequest request, HttpListenerResponse response, int kbPerSecond)
    {
        if (!File.Exists(path))
        {
            response.StatusCode = 404;
            return;
        }
        using (FileStream file = File.OpenRead(path))
        {
            Match range = Regex.Match(request.Headers["Range"] ?? "", @"bytes=(\d+)-");
            if (range.Success)
            {
                file.Position = long.Parse(range.Groups[1].Value);
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + file.Position + "-" + (file.Length - 1) + "/" + file.Length);
            }
            response.ContentLength64 = file.Length - file.Position;
            byte[] buffer = new byte[16384];
            int read;
            while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
            {
                response.OutputStream.Write(buffer, 0, read);
                if (kbPerSecond > 0)
                {
                    Thread.Sleep(read * 1000 / (kbPerSecond * 1024));
                }
            }
        }
    }

    private static void Reply(HttpListenerResponse response, string json)
    {
        byte[] body = Encoding.UTF8.GetBytes(json);
        response.ContentType = "application/json";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
    }
}
