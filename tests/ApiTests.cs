/*
 * Integration tests that host the API in memory through WebApplicationFactory, with its BaseOrder
 * connection string pointing at a new temporary file, and call the v1 endpoints over HTTP. The
 * class fixture shares one factory, and so one database, across all tests. xUnit builds a new
 * class instance for each test, so each test gets new clients and a new random X-Application-Id,
 * and the counts it asserts rely on that id keeping other tests' orders out. Send unwraps each
 * response to its data or its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace GALREVAN.BaseOrder.Apis.Tests;

public class ApiTests : IClassFixture<ApiTests.Factory>
{
    public class Factory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Path.GetTempFileName creates a new empty file for each factory's database.
        /// </summary>
        protected override void ConfigureWebHost(IWebHostBuilder builder) =>
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:BaseOrder"] = $"Data Source={Path.GetTempFileName()}"
            }));
    }

    private readonly HttpClient _client;
    private readonly HttpClient _otherApplication;

    public ApiTests(Factory factory)
    {
        _client = factory.CreateClient();
        // This client sends a user id but no X-Application-Id, so its requests are not made for
        // _client's application.
        _otherApplication = factory.CreateClient();
        _client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
        _client.DefaultRequestHeaders.Add("X-Application-Id", Guid.NewGuid().ToString());
        _otherApplication.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
    }

    /// <summary>
    /// Checks the status code, then returns data for 200 and message otherwise, so error tests
    /// compare keys such as orderNotFound.
    /// </summary>
    private async Task<JsonNode> Send(HttpMethod method, string path, object body = null, HttpStatusCode expected = HttpStatusCode.OK, HttpClient client = null)
    {
        var request = new HttpRequestMessage(method, "/v1/" + path) { Content = body == null ? null : JsonContent.Create(body) };
        var response = await (client ?? _client).SendAsync(request);
        Assert.Equal(expected, response.StatusCode);
        var json = JsonNode.Parse(await response.Content.ReadAsStringAsync());
        return expected == HttpStatusCode.OK ? json["data"] : json["message"];
    }

    private Task<JsonNode> Get(string path, HttpStatusCode expected = HttpStatusCode.OK) => Send(HttpMethod.Get, path, null, expected);

    /// <summary>
    /// Posts one order whose single form holds one line item, code A with quantity 2, and one
    /// payment of 10.5 by card.
    /// </summary>
    private Task<JsonNode> CreateOrder(string orderNumber = "N-1", string type = "web", string workflowState = "draft", int status = 0) =>
        Send(HttpMethod.Post, "orders", new
        {
            orderNumber, type, workflowState, status,
            orderForms = new[] { new { lineItems = new[] { new { code = "A", quantity = 2 } }, payments = new[] { new { amount = 10.5, paymentMethod = "card" } } } }
        });

    private static string PaymentsPath(JsonNode order) => $"orders/{order["id"]}/orderforms/{order["orderForms"][0]["id"]}/payments";

    [Fact]
    public async Task ListOrdersFiltersSortsAndPages()
    {
        await CreateOrder("N-1");
        await CreateOrder("N-2", workflowState: "paid");
        await CreateOrder("N-3", workflowState: "shipped");
        await CreateOrder("N-4", type: "shop");
        await CreateOrder("N-5", status: 2);

        // Of the five orders, type=web drops N-4, statusObj=New drops N-5 with status 2, and the
        // workflow list drops N-3 (shipped). That leaves N-1 and N-2; sorted by descending order
        // number with size 1, page 2 holds N-1.
        var page = await Get("orders?type=web&statusObj=New&workflowState=draft&workflowState=paid&sort=orderNumber desc&page=2&size=1");

        Assert.Equal(2, (int)page["totalCount"]);
        Assert.Equal("N-1", (string)page["items"][0]["orderNumber"]);
        // Listed orders include their forms and line items through auto-include.
        Assert.Equal(2, (int)page["items"][0]["orderForms"][0]["lineItems"][0]["quantity"]);
    }

    [Fact]
    public async Task CreatedOrderIsFoundByIdWithItsFormsButNotInAnotherApplication()
    {
        var order = await CreateOrder();

        var found = await Get($"orders/{order["id"]}");
        Assert.Equal("A", (string)found["orderForms"][0]["lineItems"][0]["code"]);
        Assert.Equal(10.5m, (decimal)found["orderForms"][0]["payments"][0]["amount"]);
        // The same id read through the other application's client gives orderNotFound.
        Assert.Equal("orderNotFound", (string)await Send(HttpMethod.Get, $"orders/{order["id"]}", null, HttpStatusCode.BadRequest, _otherApplication));
    }

    [Fact]
    public async Task GetOrderByOrderNumber()
    {
        var order = await CreateOrder("N-7");

        Assert.Equal((string)order["id"], (string)(await Get("orders/by-ordernumber/N-7"))["id"]);
        Assert.Equal("orderNotFound", (string)await Get("orders/by-ordernumber/N-8", HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task UpdateOrderReplacesItsFieldsAndForms()
    {
        var order = await CreateOrder();
        // The replacement form reuses the existing form id but has no line items and one payment
        // of 4.
        var form = new { id = (string)order["orderForms"][0]["id"], payments = new[] { new { amount = 4 } } };

        await Send(HttpMethod.Put, $"orders/{order["id"]}", new { orderNumber = "N-9", orderForms = new[] { form } });

        var found = await Get($"orders/{order["id"]}");
        Assert.Equal("N-9", (string)found["orderNumber"]);
        // The old line item is gone because an update replaces the forms rather than merging them.
        Assert.Empty(found["orderForms"][0]["lineItems"].AsArray());
        Assert.Equal(4m, (decimal)found["orderForms"][0]["payments"][0]["amount"]);
    }

    [Fact]
    public async Task PatchOrderChangesOnlyTheFieldsSet()
    {
        var order = await CreateOrder();

        // Only status is sent, so workflowState must stay draft.
        var patched = await Send(HttpMethod.Patch, $"orders/{order["id"]}", new { status = 2 });

        Assert.Equal(2, (int)patched["status"]);
        Assert.Equal("draft", (string)patched["workflowState"]);
    }

    [Fact]
    public async Task DeleteOrderRemovesItWithItsLineItems()
    {
        var order = await CreateOrder();

        await Send(HttpMethod.Delete, $"orders/{order["id"]}");

        // A second delete of the same id fails with orderNotFound, which shows that the first one
        // took effect.
        Assert.Equal("orderNotFound", (string)await Send(HttpMethod.Delete, $"orders/{order["id"]}", null, HttpStatusCode.BadRequest));
        // No line items remain, so the delete reached them through the forms.
        Assert.Equal(0, (int)(await Get("lineitems"))["totalCount"]);
    }

    [Fact]
    public async Task CreateManyOrders()
    {
        await Send(HttpMethod.Post, "orders/many", new[] { new { orderNumber = "M-1" }, new { orderNumber = "M-2" } });

        Assert.Equal(2, (int)(await Get("orders"))["totalCount"]);
    }

    [Fact]
    public async Task ListAndGetPaymentsOfAnOrderForm()
    {
        var order = await CreateOrder();
        var payment = order["orderForms"][0]["payments"][0];

        Assert.Single((await Get(PaymentsPath(order))).AsArray());
        Assert.Equal("card", (string)(await Get($"{PaymentsPath(order)}/{payment["id"]}"))["paymentMethod"]);
        // The order id serves here as a payment id that matches nothing, giving paymentNotFound.
        Assert.Equal("paymentNotFound", (string)await Get($"{PaymentsPath(order)}/{order["id"]}", HttpStatusCode.BadRequest));
        // With the order id as form id, the order is found but the form is not, giving
        // orderFormNotFound.
        Assert.Equal("orderFormNotFound", (string)await Get($"orders/{order["id"]}/orderforms/{order["id"]}/payments", HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task AddAndUpdatePaymentOfAnOrderForm()
    {
        var order = await CreateOrder();

        var added = await Send(HttpMethod.Post, PaymentsPath(order), new { amount = 3 });
        await Send(HttpMethod.Put, $"{PaymentsPath(order)}/{added["id"]}", new { amount = 5, status = 1 });

        // The form now holds the payment from CreateOrder plus the one posted above.
        Assert.Equal(2, (await Get(PaymentsPath(order))).AsArray().Count);
        Assert.Equal(5m, (decimal)(await Get($"{PaymentsPath(order)}/{added["id"]}"))["amount"]);
    }

    [Fact]
    public async Task PatchPaymentOfAnOrderChangesOnlyTheFieldsSet()
    {
        var order = await CreateOrder();

        var patched = await Send(HttpMethod.Patch, $"orders/{order["id"]}/payments/{order["orderForms"][0]["payments"][0]["id"]}", new { paymentMethod = "wire" });

        // The patch returns a list of updated payments; amount stays 10.5 because only
        // paymentMethod was sent.
        Assert.Equal("wire", (string)patched[0]["paymentMethod"]);
        Assert.Equal(10.5m, (decimal)patched[0]["amount"]);
    }

    [Fact]
    public async Task ListPaymentsOfTheApplicationFiltersAndSorts()
    {
        var order = await CreateOrder();
        await Send(HttpMethod.Post, PaymentsPath(order), new { amount = 3, status = 1 });
        await Send(HttpMethod.Post, PaymentsPath(order), new { amount = 7, status = 1 });

        // Only the two payments posted with status 1 match Inactive, so the total is 2, and
        // descending amount puts 7 first.
        var page = await Get("payments?statusObj=Inactive&sort=amount desc");

        Assert.Equal(2, (int)page["totalCount"]);
        Assert.Equal(7m, (decimal)page["items"][0]["amount"]);
    }

    [Fact]
    public async Task ListLineItemsOfTheApplicationFiltersByStatus()
    {
        await CreateOrder();

        // The line item was created without a status, so it holds the default, which counts as
        // Active.
        Assert.Equal(1, (int)(await Get("lineitems?statusObj=Active"))["totalCount"]);
        Assert.Equal(0, (int)(await Get("lineitems?statusObj=Inactive"))["totalCount"]);
    }

    [Fact]
    public async Task PatchLineItemOfTheRouteId()
    {
        var order = await CreateOrder();

        // Returns a list holding the patched item; code stays A because only quantity was sent.
        var patched = await Send(HttpMethod.Patch, $"lineitems/{order["orderForms"][0]["lineItems"][0]["id"]}", new { quantity = 7 });

        Assert.Equal(7, (int)patched[0]["quantity"]);
        Assert.Equal("A", (string)patched[0]["code"]);
        Assert.Equal("orderNotFound", (string)await Send(HttpMethod.Patch, $"lineitems/{order["id"]}", new { }, HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task PatchManyLineItems()
    {
        var order = await CreateOrder();

        await Send(HttpMethod.Patch, "lineitems/many", new[] { new { id = order["orderForms"][0]["lineItems"][0]["id"], status = 1 } });

        Assert.Equal(1, (int)(await Get("lineitems"))["items"][0]["status"]);
        // A batch holding an unknown id fails as a whole with lineItemNotFound.
        Assert.Equal("lineItemNotFound", (string)await Send(HttpMethod.Patch, "lineitems/many", new[] { new { id = order["id"] } }, HttpStatusCode.BadRequest));
    }
}
