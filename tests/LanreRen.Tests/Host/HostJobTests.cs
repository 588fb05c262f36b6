/*
 * Runs each of the host's jobs end to end over HTTP against the shared host, mostly as the demo
 * admin, reading answers through Send and Str. Where no route creates the needed data, host.Db
 * writes it straight to the database with query filters off and saves after the callback. All test
 * classes in the host collection share one database, so records get distinct codes and emails, and
 * the job that seeds sample data and purges works in the second demo company.
 */
using System.Net.Http.Json;
using LanreRen.Core.Commercial;
using LanreRen.Core.Masters;
using LanreRen.Core.Security;
using Microsoft.EntityFrameworkCore;
using static LanreRen.Infrastructure.Seed.DatabaseSeeder;

namespace LanreRen.Tests.Host;

/// <summary>One test per job of the host, each through the real routes as the demo admin.</summary>
[Collection("host")]
public class HostJobTests(HostFactory host)
{
    /// <summary>
    /// xUnit makes a new class instance, and so a new client, for each test, so a header added in
    /// one test does not carry to the next.
    /// </summary>
    private readonly HttpClient _admin = host.Admin();

    [Fact]
    public async Task J01_users_roles_grants_and_field_policies()
    {
        var (status, user) = await _admin.PostAsJsonAsync("/v1/admin/users",
            new { email = "j1@demo.local", displayName = "J1", password = "Secret!123" }).Send();
        Assert.Equal(201, status);
        var userId = user.Str("id");
        // Role ids are taken from the standard role catalog rather than looked up over HTTP.
        var clerk = StandardRoleCatalog.IdFor(StandardRoleCatalog.SalesClerk);

        Assert.Equal(200, (await _admin.PostAsJsonAsync($"/v1/admin/users/{userId}/roles", new { roleId = clerk }).Send()).Status);
        // Adding the sales manager role to a user who already holds the sales clerk role is
        // refused with 409 and the code segregation-of-duties.
        var (sod, conflict) = await _admin.PostAsJsonAsync($"/v1/admin/users/{userId}/roles",
            new { roleId = StandardRoleCatalog.IdFor(StandardRoleCatalog.SalesManager) }).Send();
        Assert.Equal((409, "segregation-of-duties"), (sod, conflict.Str("code")));

        // The PUT body holds one grant, and saved reports 1 as the count written.
        var (_, grants) = await _admin.PutAsJsonAsync($"/v1/admin/roles/{clerk}/grants",
            new { grants = new[] { new { docType = "sales.invoice", action = "View", deny = false } } }).Send();
        Assert.Equal("1", grants.Str("saved"));
        var (_, template) = await _admin.PostAsync($"/v1/admin/roles/{clerk}/apply-template", null).Send();
        Assert.True(template.GetProperty("applied").GetBoolean());

        await _admin.PutAsJsonAsync($"/v1/admin/roles/{clerk}/fields",
            new { policies = new[] { new { docType = "party", field = "CreditLimit", mode = "Hidden" } } }).Send();
        var (_, fields) = await _admin.GetAsync($"/v1/admin/roles/{clerk}/fields").Send();
        Assert.Contains(fields.EnumerateArray(), f => f.Str("field") == "CreditLimit" && f.Str("mode") == "Hidden");

        // The security pack lists the user with only sales.clerk, which shows the refused manager
        // role was not stored.
        var (_, pack) = await _admin.GetAsync("/v1/admin/security-pack").Send();
        var row = pack.GetProperty("users").EnumerateArray().Single(u => u.Str("id") == userId);
        Assert.Equal(["sales.clerk"], row.GetProperty("roleCodes").EnumerateArray().Select(c => c.GetString()));
    }

    [Fact]
    public async Task J02_schema_upgrade_sample_data_and_purge()
    {
        // The host built the schema at start, so the preview reports nothing pending on Sqlite,
        // and applying still answers 200 with data preserved.
        var (_, preview) = await _admin.GetAsync("/v1/admin/schema-upgrade").Send();
        Assert.Equal(("Sqlite", "0"), (preview.Str("provider"), preview.Str("pendingCount")));
        var (applied, report) = await _admin.PostAsync("/v1/admin/schema-upgrade", null).Send();
        Assert.Equal((200, "True"), (applied, report.Str("dataPreserved")));

        // Sample data and the purge run in the second demo company, so the other jobs keep their data.
        var sa = host.Admin(DemoSaCompanyId);
        var (_, sample) = await sa.PostAsync("/v1/admin/sample-data", null).Send(); // no body: force false
        Assert.Equal(DemoSaCompanyId.ToString(), sample.Str("companyId"));
        // The receipt is created as a draft in the second company, and the purge there reports it
        // as its one stock entry.
        await sa.PostAsJsonAsync("/v1/stock-entries", new
        {
            kind = "Receipt", warehouseId = DemoWarehouseId,
            lines = new[] { new { productId = DemoStockId, quantity = 1m } }
        }).Send();
        var (_, purged) = await sa.PostAsJsonAsync("/v1/admin/purge-transactions", new { confirm = "DELETE" }).Send();
        Assert.Equal("1", purged.GetProperty("counts").Str("stockEntries"));
    }

    [Fact]
    public async Task J03_shell_settings_navigation_search_favourites_and_recents()
    {
        // The density " Compact " is stored trimmed and lower-cased, and menuOrder keeps the order
        // sent, with sales first.
        await _admin.PutAsJsonAsync("/v1/settings/shell",
            new { menuOrder = new[] { "sales", "home" }, accent = "#abc", density = " Compact " }).Send();
        var (_, shell) = await _admin.GetAsync("/v1/settings/shell").Send();
        Assert.Equal(("#abc", "compact", "sales"), (shell.Str("accent"), shell.Str("density"), shell.GetProperty("menuOrder")[0].GetString()));

        // Searching the registry for invoice finds the item whose id is invoices.
        var (_, found) = await _admin.GetAsync("/v1/navigation/registry?q=invoice").Send();
        Assert.Contains(found.EnumerateArray(), i => i.Str("id") == "invoices");

        // Favourites are written with PUT as a list of items, each with a label and an optional
        // folder, here null.
        await _admin.PutAsJsonAsync("/v1/navigation/favorites",
            new { items = new[] { new { itemId = "parties", label = "My parties", folder = (string?)null } } }).Send();
        var (_, favourites) = await _admin.GetAsync("/v1/navigation/favorites").Send();
        Assert.Equal(("parties", "My parties"), (favourites[0].Str("itemId"), favourites[0].Str("label")));

        // After posting dash to recent, the list's first entry is that item.
        await _admin.PostAsJsonAsync("/v1/navigation/recent", new { itemId = "dash" }).Send();
        var (_, recent) = await _admin.GetAsync("/v1/navigation/recent").Send();
        Assert.Equal("dash", recent[0].Str("itemId"));
    }

    [Fact]
    public async Task J04_attachments_upload_list_download_delete()
    {
        // The form parts are named file, entity and recordId, and the record is the demo customer.
        var form = new MultipartFormDataContent
        {
            { new ByteArrayContent("hello"u8.ToArray()), "file", "note.txt" },
            { new StringContent("Party"), "entity" },
            { new StringContent(DemoCustomerId.ToString()), "recordId" },
        };
        var (status, uploaded) = await _admin.PostAsync("/v1/attachments", form).Send();
        Assert.Equal((201, "note.txt"), (status, uploaded.Str("fileName")));
        var id = uploaded.Str("id");

        // The entity is stored lower-cased.
        var (_, list) = await _admin.GetAsync($"/v1/attachments?entity=party&recordId={DemoCustomerId}").Send();
        Assert.Contains(list.EnumerateArray(), a => a.Str("id") == id);
        // Downloading by id returns the uploaded bytes as the body, and once delete answers 204
        // the same id gives 404.
        Assert.Equal("hello", await _admin.GetStringAsync($"/v1/attachments/{id}"));
        Assert.Equal(204, (await _admin.DeleteAsync($"/v1/attachments/{id}").Send()).Status);
        Assert.Equal(404, (await _admin.GetAsync($"/v1/attachments/{id}").Send()).Status);
    }

    [Fact]
    public async Task J05_bank_reconciliation_draft_lines_match_submit()
    {
        // A posted receipt of 250 in the bank book (no route of this host posts payments).
        var paymentId = await host.Db(db =>
        {
            var payment = new CommercialPayment
            {
                Id = Guid.NewGuid(), TenantId = DemoTenantId, CompanyId = DemoCompanyId, BranchId = DemoHqBranchId,
                PartyId = DemoCustomerId, Number = "PAY-J5", Direction = "Receive", State = "Posted",
                Amount = 250m, AccountCode = "1200", PaidAt = DateTimeOffset.UtcNow
            };
            // Db saves once the callback returns, so adding the payment is enough, and the
            // callback hands back its id for the match step.
            db.Payments.Add(payment);
            return Task.FromResult(payment.Id);
        });

        // The statement balance of 250 equals the payment, and the new draft gets a number
        // starting with BR-.
        var (created, draft) = await _admin.PostAsJsonAsync("/v1/bank-reconciliations",
            new { cashBookId = DemoBankId, statementDate = DateTimeOffset.UtcNow, statementBalance = 250m, memo = "J5" }).Send();
        Assert.Equal(201, created);
        Assert.StartsWith("BR-", draft.Str("number"));
        var rec = $"/v1/bank-reconciliations/{draft.Str("id")}";

        // Each line call answers with the whole reconciliation, so the new line's id is read from
        // lines[0].
        var (_, withLine) = await _admin.PostAsJsonAsync($"{rec}/lines", new { amount = 250m, memo = "deposit" }).Send();
        var line = withLine.GetProperty("lines")[0].Str("id");
        // Matching links the statement line to the posted payment by id, and the line's status
        // turns to Matched.
        var (_, matched) = await _admin.PostAsJsonAsync($"{rec}/lines/{line}/match", new { paymentId }).Send();
        Assert.Equal("Matched", matched.GetProperty("lines")[0].Str("status"));
        var (_, submitted) = await _admin.PostAsync($"{rec}/submit", null).Send();
        Assert.Equal("Submitted", submitted.Str("state"));
    }

    [Fact]
    public async Task J06_price_lists_and_payment_terms()
    {
        // Builds the same list body with only the rate changing, so the PATCH changes one item
        // rate from 420 to 450.
        object List(decimal rate) => new
        {
            code = "J6", name = "Wholesale", currency = "EGP", kind = "Selling", isDefault = false, status = "Active",
            items = new[] { new { productId = DemoStockId, rate } }
        };
        var (created, list) = await _admin.PostAsJsonAsync("/v1/price-lists", List(420m)).Send();
        Assert.Equal(201, created);
        Assert.Equal(200, (await _admin.PatchAsJsonAsync($"/v1/price-lists/{list.Str("id")}", List(450m)).Send()).Status);
        // The rate lookup takes the list by its code J6 and returns the patched 450.
        var (_, rate) = await _admin.GetAsync($"/v1/price-lists/rate?productId={DemoStockId}&listId=J6").Send();
        Assert.Equal(450m, rate.GetProperty("rate").GetDecimal());

        // The created term echoes dueDays 30 and then appears in the term list by its code.
        var (termStatus, term) = await _admin.PostAsJsonAsync("/v1/payment-terms",
            new { code = "NET30", name = "Net 30", dueDays = 30, isDefault = false, status = "Active" }).Send();
        Assert.Equal((201, 30), (termStatus, term.GetProperty("dueDays").GetInt32()));
        var (_, terms) = await _admin.GetAsync("/v1/payment-terms").Send();
        Assert.Contains(terms.EnumerateArray(), t => t.Str("code") == "NET30");
    }

    [Fact]
    public async Task J07_languages_translations_and_the_anonymous_pack()
    {
        // A new language fr is created, then given one translated entry, app.name.
        var (created, _) = await _admin.PostAsJsonAsync("/v1/i18n/languages",
            new { code = "fr", name = "French", nativeName = "Français", dictionary = "en", direction = "ltr" }).Send();
        Assert.Equal(201, created);
        await _admin.PutAsJsonAsync("/v1/i18n/fr/entries", new { entries = new[] { new { key = "app.name", value = "LanreRen FR" } } }).Send();

        // The fr pack returns the language record and a dictionary map from key to value.
        var (_, pack) = await _admin.GetAsync("/v1/i18n/fr").Send();
        Assert.Equal(("fr", "LanreRen FR"), (pack.GetProperty("language").Str("code"), pack.GetProperty("dictionary").Str("app.name")));
        // The same key sent with spaces updates its one row, so the list still answers.
        await _admin.PutAsJsonAsync("/v1/i18n/fr/entries", new { entries = new[] { new { key = " app.name ", value = "LanreRen Fr" } } }).Send();
        var (listed, list) = await _admin.GetAsync("/v1/i18n/fr/entries").Send();
        Assert.Equal((200, "LanreRen Fr"), (listed, list.GetProperty("entries").EnumerateArray().Single(e => e.Str("key") == "app.name").Str("value")));
        // The en pack is read with a client that has no token and still answers 200.
        var (anonymous, english) = await host.CreateClient().GetAsync("/v1/i18n/en").Send();
        Assert.Equal((200, "en"), (anonymous, english.GetProperty("language").Str("dictionary")));
    }

    [Fact]
    public async Task J08_licence_status_trial_and_a_refused_code()
    {
        // The licence routes are called without a token.
        var client = host.CreateClient();
        // Before start-trial is called here, the status already reads trial and allowed.
        var (_, status) = await client.GetAsync("/v1/license/status").Send();
        Assert.Equal(("trial", "True"), (status.Str("mode"), status.Str("allowed")));
        var (_, trial) = await client.PostAsync("/v1/license/start-trial", null).Send();
        Assert.Equal("True", trial.Str("isTrial"));
        // As in the licence store tests, a malformed code counts as invalid rather than missing.
        var (refused, bad) = await client.PostAsJsonAsync("/v1/license/activate", new { code = "NOT-A-LICENCE" }).Send();
        Assert.Equal((400, "True", "False"), (refused, bad.Str("invalid"), bad.Str("valid")));
    }

    [Fact]
    public async Task J09_company_and_branch_profiles()
    {
        // The company profile carries the company and its branches, with the Alexandria branch
        // among them.
        var (_, profile) = await _admin.GetAsync($"/v1/companies/{DemoCompanyId}").Send();
        Assert.Equal("DEMO-CO", profile.GetProperty("company").Str("code"));
        Assert.Contains(profile.GetProperty("branches").EnumerateArray(), b => b.Str("id") == DemoAlexBranchId.ToString());

        // A PATCH sending one field returns the updated record with that field changed.
        var (_, company) = await _admin.PatchAsJsonAsync($"/v1/companies/{DemoCompanyId}", new { phone = "+20 2 1234567" }).Send();
        Assert.Equal("+20 2 1234567", company.Str("phone"));
        var (_, branch) = await _admin.PatchAsJsonAsync($"/v1/branches/{DemoAlexBranchId}", new { city = "Alexandria" }).Send();
        Assert.Equal("Alexandria", branch.Str("city"));
    }

    [Fact]
    public async Task J10_report_catalogue_and_a_report_run()
    {
        var (_, catalogue) = await _admin.GetAsync("/v1/reports").Send();
        Assert.Contains(catalogue.EnumerateArray(), r => r.Str("id") == "sales-summary");

        // Counts the demo company's sales invoices, all and posted, straight from the database, to
        // compare with the report's one row.
        var (count, posted) = await host.Db(async db =>
        {
            var sales = db.Invoices.Where(i => i.CompanyId == DemoCompanyId && i.Direction == "Sales");
            return (await sales.CountAsync(), await sales.CountAsync(i => i.State == "Posted"));
        });
        var (_, run) = await _admin.GetAsync("/v1/reports/sales-summary/run").Send();
        var cells = run.GetProperty("rows")[0].GetProperty("cells").EnumerateArray().ToDictionary(c => c.Str("column"), c => c.Str("text"));
        // A count above zero keeps the comparison from passing on a company with no sales
        // invoices.
        Assert.True(count > 0);
        Assert.Equal((count.ToString(), posted.ToString()), (cells["count"], cells["posted"]));
    }

    [Fact]
    public async Task J11_stock_entries_posting_balances_and_a_closed_period()
    {
        // Sums the quantity over every balance row for the demo stock product in the demo
        // warehouse.
        async Task<decimal> Balance()
        {
            var (_, body) = await _admin.GetAsync($"/v1/stock/balance?warehouseId={DemoWarehouseId}").Send();
            return body.GetProperty("balances").EnumerateArray()
                .Where(b => b.Str("productId") == DemoStockId.ToString()).Sum(b => b.GetProperty("quantity").GetDecimal());
        }
        // Creates a receipt draft for the given date and quantity and returns its route for the
        // later PATCH and post calls.
        async Task<string> Draft(DateTimeOffset date, decimal quantity)
        {
            var (_, entry) = await _admin.PostAsJsonAsync("/v1/stock-entries", new
            {
                kind = "Receipt", warehouseId = DemoWarehouseId, entryDate = date,
                lines = new[] { new { productId = DemoStockId, quantity } }
            }).Send();
            return $"/v1/stock-entries/{entry.Str("id")}";
        }

        var before = await Balance();
        var entry = await Draft(DateTimeOffset.UtcNow, 10m);
        // The PATCH replaces the line's 10 with 7, and after posting the balance rises by 7, not
        // by 10 or 17.
        await _admin.PatchAsJsonAsync(entry, new { lines = new[] { new { productId = DemoStockId, quantity = 7m } } }).Send();
        var (posted, result) = await _admin.PostAsync($"{entry}/post", null).Send();
        Assert.Equal((200, "Posted"), (posted, result.GetProperty("entry").Str("state")));
        Assert.Equal(before + 7m, await Balance());

        // A closed January 2020 period is written for the demo company directly, since the test
        // posts into it next.
        await host.Db(db =>
        {
            db.FiscalPeriods.Add(new FiscalPeriod
            {
                Id = Guid.NewGuid(), TenantId = DemoTenantId, CompanyId = DemoCompanyId, YearCode = "2020", Code = "2020-01",
                Name = "January 2020", StartDate = new(2020, 1, 1, 0, 0, 0, TimeSpan.Zero),
                EndDate = new(2020, 1, 31, 23, 59, 59, TimeSpan.Zero), Status = "Closed"
            });
            return Task.FromResult(0);
        });
        // A draft dated 15 January 2020 falls inside the closed period, and posting it answers
        // 409.
        var backDated = await Draft(new(2020, 1, 15, 0, 0, 0, TimeSpan.Zero), 1m);
        Assert.Equal(409, (await _admin.PostAsync($"{backDated}/post", null).Send()).Status);
        // The company-wide closing holds an entry made in a branch too.
        _admin.DefaultRequestHeaders.Add("X-Branch-Id", DemoHqBranchId.ToString());
        var inBranch = await Draft(new(2020, 1, 15, 0, 0, 0, TimeSpan.Zero), 1m);
        Assert.Equal(409, (await _admin.PostAsync($"{inBranch}/post", null).Send()).Status);
    }

    [Fact]
    public async Task J12_one_invoices_document_flow()
    {
        // The operating route returns one invoice together with its party and its next actions.
        var (status, flow) = await _admin.GetAsync($"/api/operating/invoices/{DemoAlexInvoiceId}").Send();
        Assert.Equal(200, status);
        var invoice = flow.GetProperty("invoice");
        // The Alexandria branch keeps its own copy of the demo customer (books isolation).
        Assert.Equal(("ALX-DEMO-00001", "Draft"), (invoice.Str("number"), invoice.Str("state")));
        Assert.Equal(invoice.Str("partyId"), flow.GetProperty("party").Str("id"));
        // A draft invoice offers Submit, Cancel and Print, in that order.
        Assert.Equal(["Submit", "Cancel", "Print"], flow.GetProperty("next_actions").EnumerateArray().Select(a => a.GetString()));
        Assert.Equal(404, (await _admin.GetAsync($"/api/operating/invoices/{Guid.NewGuid()}").Send()).Status);
    }
}
