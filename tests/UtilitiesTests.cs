/*
 * Tests the utility code: MiniJSON dictionaries mapped onto objects by Util.toObject and
 * DataUtility, profile, friend and picture helpers, XML file lists, the table enum lookups,
 * SimpleHttpRequest against a local HttpListener, the rounding and random helpers, and the
 * WINPhoneSocket shim over a loopback connection. The constructor resets EngineLoop before each
 * test. The Sample class gives toObject a property, fields, enums, a nested object, arrays and a
 * List so one JSON text can exercise each conversion. Network tests take a free port by opening a
 * TcpListener on port 0 and stopping it again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cynelor;
using WINPhoneSocket;
using Xunit;

// Issue 3: JSON mapping, Graph JSON helpers, data utility, table attribute, HTTP helper, math and the socket shim.
public class UtilitiesTests
{
    public UtilitiesTests()
    {
        UnityEngine.EngineLoop.Reset();
    }

    public enum Kind { Walk, Run }

    /// <summary>
    /// Its members cover each case toObject handles: an enum read by name and by number, a float, a
    /// nested object, object and string arrays, and a List member, which stays unset.
    /// </summary>
    public class Sample
    {
        public Kind KindByName { get; set; }
        public Kind KindByNumber;
        public float Speed;
        public UserInfoData Nested;
        public LinkData[] Links;
        public string[] Names;
        public List<int> Unsupported;
    }

    [Fact]
    public void ToObject_FillsServerUserInfo()
    {
        var reply = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
            "{\"GUID\":\"g-1\",\"FBName\":\"Tess\",\"AccountLevel\":12,\"Rank\":3,\"MostCommonUsed_CharacterID\":1001,\"error\":null,\"extra\":true}");
        // JSON numbers are converted to each member's type (byte, uint and ushort here); keys with
        // no matching member, such as "error" and "extra", are ignored, and FBID, which is absent,
        // stays null.
        UserInfoData info = Util.toObject<UserInfoData>(new UserInfoData(), reply);
        Assert.Equal("g-1", info.GUID);
        Assert.Equal("Tess", info.FBName);
        Assert.Equal((byte)12, info.AccountLevel);
        Assert.Equal(3u, info.Rank);
        Assert.Equal((ushort)1001, info.MostCommonUsed_CharacterID);
        Assert.Null(info.FBID);
    }

    [Fact]
    public void ToObject_ConvertsEnumsNestedObjectsAndArrays_AndLeavesListMembersUnset()
    {
        var dict = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
            "{\"KindByName\":\"run\",\"KindByNumber\":1,\"Speed\":2.5,\"Nested\":{\"QuickID\":\"Q7\"}," +
            "\"Links\":[{\"ID\":4,\"Link_URL_FB\":\"fb\"}],\"Names\":[\"a\",null],\"Unsupported\":[1,2]}");
        Sample s = Util.toObject<Sample>(new Sample(), dict);
        // Lowercase "run" still maps to Kind.Run, so the enum name is matched regardless of case.
        Assert.Equal(Kind.Run, s.KindByName);
        Assert.Equal(Kind.Run, s.KindByNumber);
        Assert.Equal(2.5f, s.Speed);
        Assert.Equal("Q7", s.Nested.QuickID);
        Assert.Equal((ushort)4, s.Links[0].ID);
        Assert.Equal("fb", s.Links[0].Link_URL_FB);
        // A null inside a string array becomes an empty string.
        Assert.Equal(new[] { "a", "" }, s.Names);
        Assert.Null(s.Unsupported);
    }

    [Fact]
    public void GraphJson_GivesProfileAndFriendLists()
    {
        string me = "{\"id\":\"11\",\"first_name\":\"Tess\",\"friends\":{\"data\":[{\"id\":\"12\",\"first_name\":\"Kai\"}]}," +
            "\"invitable_friends\":{\"data\":[{\"id\":\"tok-1\",\"name\":\"Jun Wang\"},{\"id\":\"tok-2\",\"name\":\"Ann Hsu\"}]}}";
        // The profile holds only the fields present in the text; there is no "name" key, although
        // the invitable friends have one.
        Dictionary<string, string> profile = Util.DeserializeJSONProfile(me);
        Assert.Equal("Tess", profile["first_name"]);
        Assert.Equal("11", profile["id"]);
        Assert.False(profile.ContainsKey("name"));
        Assert.Equal(2, Util.DeserializeJSONFriendsNotInApp(me).Count);
        Assert.Equal("Kai", ((Dictionary<string, object>)Util.DeserializeJSONFriendsInApp(me)[0])["first_name"]);
        // Without a friends object, the in-app list is empty rather than null.
        Assert.Empty(Util.DeserializeJSONFriendsInApp("{\"id\":\"11\"}"));
    }

    [Fact]
    public void PictureUrl_IsBuiltAndReadBack()
    {
        // Width and height are appended only when given, as is type, and each URL shown ends in
        // redirect=false.
        Assert.Equal("/me/picture?g&width=128&height=128&redirect=false", Util.GetPictureURL("me", 128, 128));
        Assert.Equal("/7/picture?g&type=square&redirect=false", Util.GetPictureURL("7", type: "square"));
        Assert.Equal("http://127.0.0.1/p.png", Util.DeserializePictureURLString("{\"data\":{\"url\":\"http://127.0.0.1/p.png\",\"is_silhouette\":false}}"));
        // Null is returned when the data object has no url.
        Assert.Null(Util.DeserializePictureURLString("{\"data\":{\"is_silhouette\":true}}"));
    }

    [Fact]
    public void DataUtility_JsonRowsByTableTypeAndSingleObject()
    {
        object rows = null;
        Type rowType = EnumClassValue.GetClassType(EnumDataTables.LinkUrl);
        // The array element 5 is not an object, so it is skipped and two rows remain; the second
        // row sets only ID.
        Assert.True(DataUtility.DeserializeObject(rowType, "[{\"ID\":1,\"Link_URL_1\":\"a\"},5,{\"ID\":2}]", ref rows));
        var list = (List<object>)rows;
        Assert.Equal(2, list.Count);
        Assert.Equal("a", ((LinkData)list[0]).Link_URL_1);
        Assert.Equal((ushort)2, ((LinkData)list[1]).ID);

        object one = null;
        // A dictionary is serialised to text and read back as a single UserInfoData, so Rank 9
        // becomes 9u.
        string text = DataUtility.SerializeObject(new Dictionary<string, object> { { "GUID", "g" }, { "Rank", 9 } });
        Assert.True(DataUtility.DeserializeObject<UserInfoData>(text, ref one));
        Assert.Equal(9u, ((UserInfoData)one).Rank);
        // Asking for string rows from "[]" returns false.
        Assert.False(DataUtility.DeserializeObject(typeof(string), "[]", ref one));
    }

    [Fact]
    public void DataUtility_XmlFileList_AndParseErrorGivesDefault()
    {
        string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfFileInfoData>" +
            "<FileInfoData><Name>Level1</Name><RelatedPath>/bundles</RelatedPath><Version>3</Version><Size>1024</Size><FileState>Normal</FileState></FileInfoData>" +
            "<FileInfoData><Name>Old</Name><Version>1</Version><FileState>Lost</FileState></FileInfoData></ArrayOfFileInfoData>";
        // The second entry has no RelatedPath or Size and is still read, with its state Lost.
        var files = DataUtility.DeserializeObject<FileListInfoGenerator.FileInfoData[]>(xml);
        Assert.Equal(2, files.Length);
        Assert.Equal("Level1", files[0].Name);
        Assert.Equal(1024L, files[0].Size);
        Assert.Equal(FileListInfoGenerator.eFileDataState.Lost, files[1].FileState);

        // Truncated XML, a document that declares an entity, and an empty string all give null
        // rather than an exception.
        Assert.Null(DataUtility.DeserializeObject<FileListInfoGenerator.FileInfoData[]>("<ArrayOfFileInfoData><FileInfoData>"));
        string external = "<?xml version=\"1.0\"?><!DOCTYPE a [<!ENTITY x SYSTEM \"file:///etc/hostname\">]><ArrayOfFileInfoData><FileInfoData><Name>&x;</Name></FileInfoData></ArrayOfFileInfoData>";
        Assert.Null(DataUtility.DeserializeObject<FileListInfoGenerator.FileInfoData[]>(external));
        Assert.Null(DataUtility.DeserializeObject<FileListInfoGenerator.FileInfoData[]>(string.Empty));
    }

    [Fact]
    public void CreateObject_FillsMailFromMailboxDictionary_SkippingBadValues()
    {
        // "not-bool" cannot become a bool, so delete keeps its default false, and the unknown key
        // is ignored.
        var mail = DataUtility.CreateObject<MailData>(new Dictionary<string, object> { { "sender_fbid", "100002" }, { "delete", "not-bool" }, { "unknown", 1 } });
        Assert.Equal("100002", mail.sender_fbid);
        Assert.False(mail.delete);
        // In the list form, the non-dictionary "skip" is left out, so exactly one mail is built.
        var mails = DataUtility.CreateObject<MailData>(new List<object> { new Dictionary<string, object> { { "delete", true } }, "skip" });
        Assert.True(Assert.Single(mails).IsDelete());
    }

    [Fact]
    public void EnumClassValue_GivesRowTypeAndLowerCaseFile()
    {
        Assert.Equal(typeof(CharacterData), EnumClassValue.GetClassType(EnumDataTables.Character));
        Assert.Equal("aisettingdata", EnumClassValue.GetFileName(EnumDataTables.AISettingData));
        // An enum that is not a data table gives no file name.
        Assert.Null(EnumClassValue.GetFileName(Kind.Walk));
    }

    [Fact]
    public async Task SimpleHttpRequest_PostsFormAndBytesAndDownloads()
    {
        // Port 0 finds a free port, which HttpListener then takes; the listener answers three
        // requests, one for each call below.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string url = "http://127.0.0.1:" + port + "/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            for (int i = 0; i < 3; i++)
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                // Each reply echoes method, path, content type and body, separated by spaces, so
                // the test can see exactly what was sent.
                byte[] reply = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + ctx.Request.ContentType + " " + body);
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
        });

        var form = new TaskCompletionSource<string>();
        SimpleHttpRequest.HttpPostRequest(url + "form", new NameValueCollection { { "a", "1" }, { "b", "x y" } },
            (s, e) => form.SetResult(e.Error != null ? e.Error.Message : Encoding.UTF8.GetString(e.Result) + "|" + e.UserState), "token");
        // "x y" is form-encoded as "x+y", and the user state "token" comes back as e.UserState.
        Assert.Equal("POST /form application/x-www-form-urlencoded a=1&b=x+y|token", await form.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        var data = new TaskCompletionSource<string>();
        SimpleHttpRequest.HttpPostRequest(url + "data", Encoding.UTF8.GetBytes("raw=1"),
            (s, e) => data.SetResult(e.Error != null ? e.Error.Message : Encoding.UTF8.GetString(e.Result)));
        // A byte body is also sent with the form content type.
        Assert.Equal("POST /data application/x-www-form-urlencoded raw=1", await data.Task.WaitAsync(TimeSpan.FromSeconds(5)));

        var download = new TaskCompletionSource<string>();
        SimpleHttpRequest.DownloadData(url + "file", (s, e) => download.SetResult(e.Error != null ? e.Error.Message : Encoding.UTF8.GetString(e.Result)));
        // A GET has no content type and no body, leaving two trailing spaces.
        Assert.Equal("GET /file  ", await download.Task.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void BelvoraMath_RoundsHalfAwayFromZero_AndBelvoraRandomStaysInRange()
    {
        // Halves round away from zero: 2.5 gives 3, -2.5 gives -3 and 0.5m gives 1, where
        // round-half-to-even would give 2, -2 and 0.
        Assert.Equal(3.0, BelvoraMath.Round(2.5));
        Assert.Equal(-3.0, BelvoraMath.Round(-2.5));
        Assert.Equal(1m, BelvoraMath.Round(0.5m));
        // The upper bound is exclusive: Next(10) stays in 0 to 9 and Next(5, 8) in 5 to 7, checked
        // over 2000 draws.
        for (int i = 0; i < 2000; i++)
        {
            Assert.True(BelvoraRandom.Next() >= 0);
            Assert.InRange(BelvoraRandom.Next(10), 0, 9);
            Assert.InRange(BelvoraRandom.Next(5, 8), 5, 7);
            Assert.InRange(BelvoraRandom.Next(10u), 0u, 9u);
            Assert.InRange(BelvoraRandom.Next(5u, 8u), 5u, 7u);
        }
    }

    [Fact]
    public void SocketShim_ConnectsSendsAndReceivesOnLoopback()
    {
        // The server listens on a system-chosen loopback port that the shim connects to.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var e = new SocketAsyncEventArgs_WinRT();
        var completed = new AutoResetEvent(false);
        e.Completed += (s, a) => completed.Set();
        e.CreateSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        SocketPackage socket = e.AcceptSocket;
        e.RemoteEndPoint = server.LocalEndpoint;

        // True means the connect is pending and Completed will fire; false means it finished at
        // once, so there is nothing to wait for.
        if (e.Connect(socket))
            Assert.True(completed.WaitOne(5000));
        Assert.Equal(WINPhoneSocket.SocketAsyncOperation.Connect, e.LastOperation);
        Assert.Equal(0, e.SocketError);
        using TcpClient peer = server.AcceptTcpClient();

        e.SetBuffer(new byte[] { 1, 2, 3 }, 0, 3);
        // The send follows the same pattern: wait for Completed only when it reports pending.
        if (socket.SendAsync(e))
            Assert.True(completed.WaitOne(5000));
        Assert.Equal(3, e.BytesTransferred);
        byte[] got = new byte[3];
        Assert.Equal(3, peer.GetStream().Read(got, 0, 3));
        Assert.Equal(new byte[] { 1, 2, 3 }, got);

        // Data already waiting: the receive completes at once, reported by false, with no Completed event.
        peer.GetStream().Write(new byte[] { 7, 8, 9 }, 0, 3);
        // Waiting until three bytes are available makes sure the data has arrived before the
        // receive starts.
        SpinWait.SpinUntil(() => socket.Socket.Available == 3, 5000);
        e.SetBuffer(new byte[8], 0, 8);
        Assert.False(socket.ReceiveAsync(e));
        Assert.Equal(3, e.BytesTransferred);
        // SubArray takes the first three bytes of the 8-byte buffer, which are all the receive
        // filled.
        Assert.Equal(new byte[] { 7, 8, 9 }, WINPhoneSocket.SocketAsyncEventArgs_WinRT.SubArray(e.Buffer, 0, 3));

        // Nothing waiting: the receive is pending and Completed reports it.
        e.SetBuffer(0, 8);
        Assert.True(socket.ReceiveAsync(e));
        peer.GetStream().Write(new byte[] { 4 }, 0, 1);
        Assert.True(completed.WaitOne(5000));
        // A pending receive completes with the single byte written after it started.
        Assert.Equal(1, e.BytesTransferred);
        socket.Socket.Close();
        server.Stop();
    }
}
