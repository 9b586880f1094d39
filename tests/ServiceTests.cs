/*
 * Runs the Api client against a local stub server that is started once for the class on a free
 * loopback port. Each test points the static Api.BaseUrl at it. The tests then check a send round
 * trip, the shape of the styles and version replies, and how HTTP and connection failures become a
 * status and an error code.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CorelDraw;
using QuariDex;
using StubServer;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// Static initialisation starts the server before any test reads Service.
    /// </summary>
    static readonly string Service = Start();

    static string Start()
    {
        var prefix = "http://127.0.0.1:" + FreePort() + "/api/";
        Server.Start(prefix);
        // The trailing slash is dropped because request paths are passed with a leading one.
        return prefix.TrimEnd('/');
    }

    static int FreePort()
    {
        // Port 0 lets the system pick a free port, and the listener is stopped again so the port
        // is left unbound.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public void SendsTheSelectionAndAnswersItsPage()
    {
        Api.BaseUrl = Service;
        var app = new Application { ActiveDocument = new Document { Selection = new ShapeRange(Shape.Rectangle(0, 10, 10, 10).Filled("#123456")) } };
        var art = SvgExport.ForSend(app);

        var r = Api.Post("/send", new Dictionary<string, object> { ["style"] = "acrylic", ["svg"] = art.Svg, ["back"] = null, ["report"] = art.Rep, ["plugin"] = Api.Version });

        Assert.Equal(200, r.Status);
        // The returned url serves a page that contains the SVG that was sent.
        Assert.Contains(art.Svg, new WebClient { Encoding = Encoding.UTF8 }.DownloadString((string)r.Body["url"]));
    }

    [Fact]
    public void StylesAndVersionAnswerAsThePanelReadsThem()
    {
        Api.BaseUrl = Service;
        var styles = ((IEnumerable)Api.Get("/styles").Body["styles"]).OfType<Dictionary<string, object>>().ToList();
        Assert.Equal(3, styles.Count);
        Assert.Single(styles, s => (bool)s["backArt"]);
        Assert.Single(styles, s => (bool)s["admin"]);

        var version = Api.Get("/version").Body;
        Assert.True(Api.CompareVersions((string)version["latest"], Api.Version) > 0);
        Assert.True(Api.CompareVersions(Api.Version, (string)version["min"]) >= 0);
    }

    [Fact]
    public void ApiTurnsFailuresIntoErrorCodes()
    {
        Api.BaseUrl = Service;
        var bad = Api.Post("/send", new Dictionary<string, object> { ["style"] = "no-such-style", ["svg"] = "<svg/>", ["plugin"] = Api.Version });
        Assert.Equal((400, "bad-style"), (bad.Status, bad.Body["error"]));

        var page = Api.Get("/open/no-such-id");
        // A failing status with no error code of its own maps to http- followed by the number.
        Assert.Equal((404, "http-404"), (page.Status, page.Body["error"]));

        // Nothing listens on a freshly freed port, so the request cannot connect and reports
        // status 0 with the error network.
        Api.BaseUrl = "http://127.0.0.1:" + FreePort() + "/api";
        var closed = Api.Get("/version");
        Assert.Equal((0, "network"), (closed.Status, closed.Body["error"]));
    }
}
