/*
 * Tests the project database layer and the HTTP connection layer of the data access code. The
 * project database tests build a new ProjectDatabaseFixture for each test and dispose it
 * afterwards, and they read and write only through the static DatabaseSupport methods. The
 * connection tests start a loopback HTTP server that gives every request one fixed status and JSON
 * body. They then check what ConnectionDao sent (method, path, Authorization header and body) and
 * how it turned the reply into DataAccessResults. The settings' server address points at that
 * server only while the client is prepared, and is restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DataStudio.BusinessAccess;
using DataStudio.DataAccess.Cloud;
using DataStudio.DataAccess.Local;
using DataStudio.Properties;
using DataStudio.Support;
using Xunit;

namespace DataStudio.Tests;

/// <summary>
/// The DatabaseSupport getters take no file path, so they work on shared state; putting these tests
/// in the shared collection keeps them from running in parallel with other database tests.
/// </summary>
[Collection("ProjectDatabase")]
public class ProjectDatabaseTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets its own fixture,
    /// and Dispose releases it.
    /// </summary>
    private readonly ProjectDatabaseFixture db = new ProjectDatabaseFixture();

    public void Dispose() => db.Dispose();

    [Fact]
    public void CreateProjectDatabase_MigratesEveryTable_AndReopensAnExistingFile()
    {
        // The fixture's file already holds its project row, so this covers reopening an existing
        // file: the same project Id must still be read back afterwards.
        DatabaseSupport.CreateProjectDatabase(db.FilePath);

        // Each getter reads every mapped column, so a table or column a migration missed fails here.
        Assert.Equal(db.Project.Id, DatabaseSupport.GetProjectEntities().Single().Id);
        Assert.Empty(DatabaseSupport.GetCaptureConfigurationEntities());
        Assert.Empty(DatabaseSupport.GetCaptureEntities());
        Assert.Empty(DatabaseSupport.GetSessionEntities());
        Assert.Empty(DatabaseSupport.GetLabelEntities());
        Assert.Empty(DatabaseSupport.GetLabelValueEntities());
        Assert.Empty(DatabaseSupport.GetCaptureLabelValueEntities());
        Assert.Empty(DatabaseSupport.GetCaptureMetadataValueEntities());
        Assert.Empty(DatabaseSupport.GetKnowledgePackEntities());
        Assert.Empty(DatabaseSupport.GetTransformEntities());
    }

    [Fact]
    public void ProjectJsonColumn_RoundTrips()
    {
        var project = new Project(db.Project);
        // The nested dictionary is stored in a single column; reading back "int" under AccelX/type
        // shows that both levels survived the round trip.
        project.CaptureSampleSchema = new Dictionary<string, Dictionary<string, string>> { ["AccelX"] = new Dictionary<string, string> { ["type"] = "int" } };
        Assert.True(project.UpdateOfflineProperties().Success);

        Assert.Equal("int", DatabaseSupport.GetProjectEntity(project).CaptureSampleSchema["AccelX"]["type"]);
    }

    [Fact]
    public void Segments_BulkAddUpdateRemove_RoundTrip()
    {
        // The capture, session, label and label value rows are added first so that each segment
        // has real parent Ids to refer to.
        var projectId = db.Project.Id;
        var capture = new CaptureEntity(projectId) { Name = "walk.csv" };
        capture.Add();
        var session = new SessionEntity(projectId) { Name = "Manual" };
        session.Add();
        var label = new LabelEntity(projectId);
        label.ConvertOfflineLabel("Activity", false, false);
        label.Add();
        var labelValue = new LabelValueEntity(label.Id);
        labelValue.ConvertOfflineLabeLValue("Walk");
        labelValue.Add();

        // Start is end minus 99, so the ends 99 and 199 give the segments 0–99 and 100–199.
        var segments = new[] { 99, 199 }.Select(end =>
        {
            var segment = new CaptureLabelValueEntity(projectId, capture.Id, label.Id, labelValue.Id, session.Id);
            segment.ConvertOfflineLabeLValue(end - 99, end);
            return segment;
        }).ToList();
        Assert.True(DatabaseSupport.BulkAddCaptureLabelValueEntities(segments).Success);

        // Only the first segment is changed, but both are sent to the bulk update; the second must
        // keep its end of 199.
        segments[0].CaptureSampleSequenceEnd = 49;
        Assert.True(DatabaseSupport.BulkUpdateCaptureLabelValueEntities(segments).Success);
        Assert.Equal(new[] { 49, 199 }, DatabaseSupport.GetCaptureLabelValueEntities().OrderBy(s => s.Id).Select(s => s.CaptureSampleSequenceEnd));

        // Removing only the first segment leaves just the second, which still ends at 199.
        Assert.True(DatabaseSupport.BulkRemoveCaptureLabelValueEntities(segments.Take(1).ToList()).Success);
        Assert.Equal(199, DatabaseSupport.GetCaptureLabelValueEntities().Single().CaptureSampleSequenceEnd);
    }
}

public class ConnectionDaoTests
{
    [Fact]
    public void Connect_RejectedPassword_SendsTokenFormAndReportsOAuthError()
    {
        // The 400 reply has the OAuth error shape; its error_description text is expected to
        // become the ErrorMessage.
        using var server = new LoopbackServer(HttpStatusCode.BadRequest, "{\"error\":\"invalid_grant\",\"error_description\":\"Invalid credentials given.\"}");
        var connection = new ConnectionDao();

        var results = connection.Connect(server.Address, "ann", "secret");

        Assert.Equal((false, "Invalid credentials given.", HttpStatusCode.BadRequest), (results.Success, results.ErrorMessage, results.HttpStatusCode));
        Assert.False(connection.IsConnected);
        // The path the server records is the absolute path, so the expected value puts "/" before
        // the token path.
        Assert.Equal("POST /" + Resources.OAuthTokenPath, server.Method + " " + server.Path);
        Assert.Contains("grant_type=password", server.Body);
        Assert.Contains("username=ann", server.Body);
        Assert.Contains("password=secret", server.Body);
    }

    /// <summary>
    /// Cases: 201 is a success that keeps the body as ResponseContent; 500 joins detail and data
    /// with ": "; 403 ignores detail and gives a fixed sign-in message.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.Created, "{\"id\":1}", true, null)]
    [InlineData(HttpStatusCode.InternalServerError, "{\"detail\":\"Server fault\",\"data\":\"disk full\"}", false, "Server fault: disk full")]
    [InlineData(HttpStatusCode.Forbidden, "{\"detail\":\"Token expired\"}", false, "Sign in denied. Please refresh your credentials to continue")]
    public void PostWithApiAuthorization_SendsKeyAndMapsReply(HttpStatusCode status, string reply, bool success, string errorMessage)
    {
        using var server = new LoopbackServer(status, reply);
        var userSettings = Settings.Default.UserSettings;
        var savedAddress = userSettings.ServerAddress;
        // The address must be set before PrepareClient, and the finally block restores it even if
        // preparing or posting throws.
        userSettings.ServerAddress = server.Address;
        var connection = new ConnectionDao();
        DataAccessResults results;
        try
        {
            connection.PrepareClient();
            results = connection.PostWithApiAuthorization("log/", new { message = "hello" });
        }
        finally
        {
            userSettings.ServerAddress = savedAddress;
        }

        // The anonymous object arrives serialized as JSON, and the key is sent under the Api-Key
        // scheme.
        Assert.Equal(("POST", "/log/", $"Api-Key {ConnectionSupport.API_KEY}", "{\"message\":\"hello\"}"), (server.Method, server.Path, server.Authorization, server.Body));
        Assert.Equal((success, errorMessage, status), (results.Success, results.ErrorMessage, results.HttpStatusCode));
        if (success)
        {
            Assert.Equal(reply, results.ResponseContent);
        }
    }

    /// <summary>
    /// A project item is added at its collection and updated at its Uuid below it, taking back
    /// what the server assigns.
    /// </summary>
    [Fact]
    public void ProjectItemAddAndUpdate_UseItsEndpointAndTakeBackServerFields()
    {
        var itemUuid = Guid.NewGuid();
        // A single reply serves both the POST and the PUT, so it carries created_at for Add and
        // last_modified for Update.
        using var server = new LoopbackServer(HttpStatusCode.OK, $"{{\"uuid\":\"{itemUuid}\",\"value\":\"Run\",\"created_at\":\"2026-01-02T03:04:05\",\"last_modified\":\"2026-02-03T04:05:06\"}}");
        var connection = PreparedConnection(server);
        var project = new ProjectDao { Uuid = Guid.NewGuid() };
        var labelUuid = Guid.NewGuid();
        var labelValue = new LabelValueDao(true, labelUuid) { Value = "Walk" };
        labelValue.Initialize(connection, project);

        Assert.True(labelValue.Add().Success);
        Assert.Equal(("POST", $"/project/{project.Uuid}/metadata/{labelUuid}/labelvalue/"), (server.Method, server.Path));
        // Uuid and CreatedAt come from the reply, but Value stays "Walk" even though the reply
        // says "Run".
        Assert.Equal((itemUuid, new DateTime(2026, 1, 2, 3, 4, 5), "Walk"), (labelValue.Uuid, labelValue.CreatedAt, labelValue.Value));

        // Clearing LastModified first proves that the date checked below was set by Update from
        // the reply.
        labelValue.LastModified = null;
        Assert.True(labelValue.Update().Success);
        Assert.Equal(("PUT", $"/project/{project.Uuid}/metadata/{labelUuid}/labelvalue/{itemUuid}/"), (server.Method, server.Path));
        Assert.Equal(new DateTime(2026, 2, 3, 4, 5, 6), labelValue.LastModified);
    }

    [Fact]
    public void TransformList_FailedRequest_GivesNull()
    {
        using var server = new LoopbackServer(HttpStatusCode.InternalServerError, "{\"detail\":\"Server fault\"}");
        var connection = PreparedConnection(server);

        // A 500 reply makes GetTransformList return null rather than a list.
        Assert.Null(new Transforms(connection).GetTransformList());
        Assert.Equal("/transform/", server.Path);
    }

    /// <summary>
    /// A connection whose client was prepared with the server's address as the settings' server.
    /// </summary>
    private static ConnectionDao PreparedConnection(LoopbackServer server)
    {
        var userSettings = Settings.Default.UserSettings;
        var savedAddress = userSettings.ServerAddress;
        userSettings.ServerAddress = server.Address;
        var connection = new ConnectionDao();
        try
        {
            connection.PrepareClient();
        }
        finally
        {
            userSettings.ServerAddress = savedAddress;
        }
        return connection;
    }

    /// <summary>
    /// HTTP server on 127.0.0.1 at a free port giving every request the same reply; keeps the last
    /// request.
    /// </summary>
    private sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Address { get; }
        public string Method { get; private set; }
        public string Path { get; private set; }
        public string Authorization { get; private set; }
        public string Body { get; private set; }

        public LoopbackServer(HttpStatusCode status, string reply)
        {
            // Binding to port 0 lets the system choose a free port; the probe is then stopped so
            // the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Address);
            listener.Start();
            // The background loop handles one request at a time and overwrites the recorded
            // fields, so only the last request is kept; closing the listener in Dispose ends the
            // loop.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // The request is recorded before the response is closed, so by the time the
                    // client's call returns, the test can read these fields.
                    Method = context.Request.HttpMethod;
                    Path = context.Request.Url.AbsolutePath;
                    Authorization = context.Request.Headers["Authorization"];
                    using (var reader = new StreamReader(context.Request.InputStream))
                        Body = reader.ReadToEnd();
                    context.Response.StatusCode = (int)status;
                    context.Response.ContentType = "application/json";
                    // The reply text is written as UTF-8 bytes with a JSON content type, whatever
                    // the status.
                    var bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(bytes);
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => listener.Close();
    }
}
