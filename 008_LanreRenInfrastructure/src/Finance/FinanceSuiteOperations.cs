/*
 * Runs the lending lifecycle for finance-group activities against a caller-supplied
 * LanreRenDbContext. A per-company default product is created on demand, applications are
 * validated and numbered, and credit decisions are recorded with a dual-control check on
 * overrides. Approved applications become contracts with a generated installment schedule.
 * Disbursement and repayments are posted as journal entries through the injected
 * JournalPostingService, and each is then recorded with a contract event and an account snapshot.
 * The expected order is application, then an Approved decision, optionally pledged collateral,
 * contract, disbursement (which makes the contract Active), and then repayments or early
 * settlement; each method saves its own changes.
 */
using LanreRen.Accounting;
using LanreRen.BuildingBlocks;
using LanreRen.Core.Finance;
using LanreRen.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace LanreRen.Infrastructure.Finance;

public sealed class FinanceSuiteOperations
{
    /// <summary>
    /// Builds the journal entries for disbursement and repayment; the entry and its lines that it
    /// returns are added to the context explicitly by the callers below.
    /// </summary>
    private readonly JournalPostingService _journal;

    public FinanceSuiteOperations(JournalPostingService journal) => _journal = journal;

    /// <summary>
    /// Used as the first gate in CreateApplicationAsync and AttachCollateralAsync; the answer comes
    /// entirely from FinanceGroupCapability.IsDedicated.
    /// </summary>
    public static bool IsFinanceActivity(string code) => FinanceGroupCapability.IsDedicated(code);

    public async Task<FinProduct> EnsureDefaultProductAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        string activityCode,
        CancellationToken ct = default)
    {
        // The lookup is by company, activity and the fixed code "STD", not by tenant, so one
        // default product exists per company and activity. A found product is returned untracked,
        // while a newly created one stays tracked by the context.
        var existing = await db.FinProducts.AsNoTracking()
            .FirstOrDefaultAsync(p => p.CompanyId == companyId && p.ActivityCode == activityCode && p.Code == "STD", ct);
        if (existing is not null)
            return existing;

        // Product terms are copied from the catalog profile; only the rate has a fallback,
        // becoming 18 when the profile rate is zero or negative.
        var profile = FinanceActivityCatalog.Get(activityCode);
        var product = new FinProduct
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            ActivityCode = activityCode,
            Code = "STD",
            Name = profile.ProductNameAr,
            AnnualRatePercent = profile.AnnualRatePercent > 0 ? profile.AnnualRatePercent : 18m,
            DefaultTermMonths = profile.DefaultTermMonths,
            MaxPrincipal = profile.MaxPrincipal,
            GraceMonths = profile.GraceMonths,
            BalloonPercentAtEnd = profile.BalloonPercentAtEnd,
            EarlySettlementPenaltyPercent = profile.EarlySettlementPenaltyPercent,
            ReceivableAccountCode = "1210",
            CashAccountCode = "1010",
            InterestIncomeAccountCode = "4100"
        };
        db.FinProducts.Add(product);
        // This is a save of its own, separate from the application save, so the product stays
        // persisted even if the caller's later validation rejects the application.
        await db.SaveChangesAsync(ct);
        return product;
    }

    public async Task<Result<FinApplication>> CreateApplicationAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        string activityCode,
        Guid partyId,
        decimal requestedPrincipal,
        int termMonths,
        Guid? lendingGroupId = null,
        CancellationToken ct = default)
    {
        if (!IsFinanceActivity(activityCode))
            return Result.Fail<FinApplication>("VALIDATION", "Not a finance group activity.");
        // Hub activities pass the finance-group check but are refused here, because only lending
        // verticals may originate applications.
        if (!FinanceActivityCatalog.SupportsOrigination(activityCode))
            return Result.Fail<FinApplication>("VALIDATION", "Activity is a platform hub; use a lending vertical.");

        var product = await EnsureDefaultProductAsync(db, tenantId, companyId, activityCode, ct);
        // The valid range is above zero up to MaxPrincipal inclusive; with a maximum of 50,000, a
        // request of 50,000 passes and 50,000.01 fails.
        if (requestedPrincipal <= 0 || requestedPrincipal > product.MaxPrincipal)
            return Result.Fail<FinApplication>("VALIDATION", "Requested principal out of product limits.");
        // A term of zero or less is not an error; the product default term is used instead.
        if (termMonths <= 0)
            termMonths = product.DefaultTermMonths;

        if (FinanceGroupCapability.RequiresLendingGroup(activityCode))
        {
            if (lendingGroupId is null)
                return Result.Fail<FinApplication>("VALIDATION", "Microfinance application requires lending group.");
            // The group must belong to the same company and activity as the application, not
            // merely exist.
            var okGroup = await db.FinLendingGroups.AnyAsync(
                g => g.Id == lendingGroupId && g.CompanyId == companyId && g.ActivityCode == activityCode, ct);
            if (!okGroup)
                return Result.Fail<FinApplication>("VALIDATION", "Invalid lending group.");
        }

        // Numbering counts existing applications for this company and activity. With seven already
        // present and activity "microfinance", the number is "APP-MIC-00008"; codes shorter than
        // three characters are used whole, and D5 only pads, so counts past 99999 simply grow
        // longer.
        var seq = await db.FinApplications.CountAsync(a => a.CompanyId == companyId && a.ActivityCode == activityCode, ct);
        var app = new FinApplication
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            ActivityCode = activityCode,
            PartyId = partyId,
            ProductId = product.Id,
            Number = $"APP-{activityCode[..Math.Min(3, activityCode.Length)].ToUpperInvariant()}-{seq + 1:D5}",
            Status = "Submitted",
            RequestedPrincipal = requestedPrincipal,
            TermMonths = termMonths,
            LendingGroupId = lendingGroupId,
            CreatedAt = DateTimeOffset.UtcNow
        };
        db.FinApplications.Add(app);
        await db.SaveChangesAsync(ct);
        return Result.Ok(app);
    }

    public async Task<Result<FinCreditDecision>> DecideApplicationAsync(
        LanreRenDbContext db,
        Guid applicationId,
        string outcome,
        decimal approvedLimit,
        Guid userId,
        Guid? secondApproverUserId,
        bool isOverride,
        string? reason,
        CancellationToken ct = default)
    {
        var app = await db.FinApplications.FirstOrDefaultAsync(a => a.Id == applicationId, ct);
        if (app is null)
            return Result.Fail<FinCreditDecision>("NOT_FOUND", "Application not found.");
        // Only a Submitted-style status proceeds. Since every outcome, Referred included, sets
        // Decided below, a referred application cannot be decided again through this method.
        if (app.Status is "Decided" or "Contracted")
            return Result.Fail<FinCreditDecision>("VALIDATION", "Application already decided.");

        // A null outcome becomes empty and fails the match; the comparison is case-sensitive after
        // trimming.
        outcome = (outcome ?? "").Trim();
        if (outcome is not ("Approved" or "Declined" or "Referred"))
            return Result.Fail<FinCreditDecision>("VALIDATION", "Invalid outcome.");

        // Only overrides need the second approver. On a normal decision, any second approver
        // passed in is stored unchecked.
        if (isOverride && (secondApproverUserId is null || secondApproverUserId == userId))
            return Result.Fail<FinCreditDecision>("FORBIDDEN", "Dual control: second approver required and must differ.");

        // An Approved decision with no positive limit takes the requested amount, e.g. a request
        // of 10,000 with limit 0 records 10,000; Declined and Referred keep the limit as given.
        if (outcome == "Approved" && approvedLimit <= 0)
            approvedLimit = app.RequestedPrincipal;

        var decision = new FinCreditDecision
        {
            Id = Guid.NewGuid(),
            ApplicationId = app.Id,
            Outcome = outcome,
            ApprovedLimit = approvedLimit,
            Reason = reason,
            DecidedByUserId = userId,
            SecondApproverUserId = secondApproverUserId,
            IsOverride = isOverride,
            DecidedAt = DateTimeOffset.UtcNow
        };
        db.FinCreditDecisions.Add(decision);
        app.Status = "Decided";
        await db.SaveChangesAsync(ct);
        return Result.Ok(decision);
    }

    public async Task<Result<FinContract>> CreateContractAsync(
        LanreRenDbContext db,
        Guid applicationId,
        DateOnly? startDate,
        CancellationToken ct = default)
    {
        var app = await db.FinApplications.FirstOrDefaultAsync(a => a.Id == applicationId, ct);
        if (app is null)
            return Result.Fail<FinContract>("NOT_FOUND", "Application not found.");
        // Only Contracted is blocked here; whether the application was approved is decided by the
        // latest decision below.
        if (app.Status == "Contracted")
            return Result.Fail<FinContract>("VALIDATION", "Application already contracted.");
        // The newest decision by DecidedAt is the one that counts, so approval depends on that
        // single row.
        var decision = await db.FinCreditDecisions.OrderByDescending(d => d.DecidedAt)
            .FirstOrDefaultAsync(d => d.ApplicationId == applicationId, ct);
        if (decision is null || decision.Outcome != "Approved")
            return Result.Fail<FinContract>("FORBIDDEN", "Cannot create contract without approved decision.");
        if (app.RequestedPrincipal > decision.ApprovedLimit)
            return Result.Fail<FinContract>("VALIDATION", "Requested amount exceeds approved limit.");

        if (FinanceGroupCapability.RequiresLendingGroup(app.ActivityCode))
        {
            if (app.LendingGroupId is null)
                return Result.Fail<FinContract>("VALIDATION", "Microfinance contract requires lending group on application.");
            // Membership is counted at contract time, so a group that was valid when the
            // application was made still needs two or more members now.
            var members = await db.FinLendingGroupMembers.CountAsync(m => m.GroupId == app.LendingGroupId, ct);
            if (members < 2)
                return Result.Fail<FinContract>("VALIDATION", "Lending group must have at least two members.");
        }

        if (FinanceActivityCatalog.RequiresFactoringInvoice(app.ActivityCode))
        {
            // Any invoice on the application with a status other than Disputed satisfies the
            // factoring requirement.
            var inv = await db.FinFactoringInvoices.AsNoTracking()
                .FirstOrDefaultAsync(i => i.ApplicationId == applicationId && i.Status != "Disputed", ct);
            if (inv is null)
                return Result.Fail<FinContract>("VALIDATION", "Factoring requires registered invoice on application.");
        }

        if (FinanceGroupCapability.RequiresSecuredCollateral(app.ActivityCode))
        {
            // Pledged rows are loaded and the one with the highest appraised value is picked in
            // memory; only that single item sets the cap, and values are not summed.
            var coll = (await db.FinCollaterals.AsNoTracking()
                    .Where(c => c.ApplicationId == applicationId && c.Status == "Pledged")
                    .ToListAsync(ct))
                .OrderByDescending(c => c.AppraisedValue)
                .FirstOrDefault();
            if (coll is null)
                return Result.Fail<FinContract>("VALIDATION", "Secured product requires pledged collateral.");
            // The cap is appraised value times LTV percent over 100. For example, 100,000 at 80
            // gives 80,000, so a principal of 80,000 passes and 80,001 fails.
            var cap = coll.AppraisedValue * coll.LtvCapPercent / 100m;
            if (app.RequestedPrincipal > cap)
                return Result.Fail<FinContract>("VALIDATION", "Principal exceeds collateral LTV cap.");
        }

        // FirstAsync throws rather than returning a failure if the product row is missing.
        var product = await db.FinProducts.FirstAsync(p => p.Id == app.ProductId, ct);
        var start = startDate ?? DateOnly.FromDateTime(DateTime.UtcNow);
        // Contract numbers count across all activities of the company, giving "LN-00001",
        // "LN-00002" and so on, unlike the per-activity application numbers.
        var seq = await db.FinContracts.CountAsync(c => c.CompanyId == app.CompanyId, ct);
        var contract = new FinContract
        {
            Id = Guid.NewGuid(),
            TenantId = app.TenantId,
            CompanyId = app.CompanyId,
            ActivityCode = app.ActivityCode,
            ApplicationId = app.Id,
            PartyId = app.PartyId,
            ProductId = app.ProductId,
            Number = $"LN-{seq + 1:D5}",
            Status = "Approved",
            Principal = app.RequestedPrincipal,
            OutstandingPrincipal = app.RequestedPrincipal,
            AnnualRatePercent = product.AnnualRatePercent,
            TermMonths = app.TermMonths,
            StartDate = start,
            CreatedAt = DateTimeOffset.UtcNow
        };
        db.FinContracts.Add(contract);

        // The overload with ScheduleOptions is used only when the product has grace months or a
        // balloon; otherwise the plain equal-payment schedule is built.
        var lines = product.GraceMonths > 0 || product.BalloonPercentAtEnd > 0
            ? FinanceScheduleEngine.BuildEqualPaymentSchedule(
                contract.Principal,
                contract.AnnualRatePercent,
                contract.TermMonths,
                contract.StartDate,
                new FinanceScheduleEngine.ScheduleOptions(product.GraceMonths, product.BalloonPercentAtEnd))
            : FinanceScheduleEngine.BuildEqualPaymentSchedule(
                contract.Principal,
                contract.AnnualRatePercent,
                contract.TermMonths,
                contract.StartDate);

        // Each schedule line becomes an Open installment keyed to the contract; the contract,
        // installments and application status are all saved together in one SaveChanges.
        foreach (var line in lines)
        {
            db.FinInstallments.Add(new FinInstallment
            {
                Id = Guid.NewGuid(),
                ContractId = contract.Id,
                Sequence = line.Sequence,
                DueDate = line.DueDate,
                PrincipalDue = line.Principal,
                InterestDue = line.Interest,
                FeeDue = line.Fee,
                Status = "Open"
            });
        }

        app.Status = "Contracted";
        await db.SaveChangesAsync(ct);
        return Result.Ok(contract);
    }

    public async Task<Result<FinDisbursement>> DisburseAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        Guid userId,
        Guid contractId,
        IClock clock,
        CancellationToken ct = default)
    {
        var contract = await db.FinContracts.FirstOrDefaultAsync(c => c.Id == contractId, ct);
        if (contract is null)
            return Result.Fail<FinDisbursement>("NOT_FOUND", "Contract not found.");
        // Active and Closed contracts are rejected; any other status, such as the initial
        // Approved, may be disbursed.
        if (contract.Status is "Active" or "Closed")
            return Result.Fail<FinDisbursement>("VALIDATION", "Contract already disbursed or closed.");

        var product = await db.FinProducts.FirstAsync(p => p.Id == contract.ProductId, ct);
        // The idempotency key depends only on the activity and the contract Id (in "N" format), so
        // repeated disbursement attempts for one contract present the same key to the journal
        // service.
        var idem = $"JE-FIN-{contract.ActivityCode}-{contract.Id:N}";
        // Disbursement debits the receivable account and credits cash for the full principal, and
        // the two lines balance.
        var draft = new JournalDraft
        {
            Memo = "Finance disbursement " + contract.Number,
            Lines = new[]
            {
                new JournalLineDraft { AccountCode = product.ReceivableAccountCode, Debit = contract.Principal, Credit = 0 },
                new JournalLineDraft { AccountCode = product.CashAccountCode, Debit = 0, Credit = contract.Principal }
            }
        };
        var posted = _journal.Post(tenantId, companyId, userId, idem, draft, clock);
        if (!posted.IsSuccess && posted.Error is { } e)
        {
            return Result.Fail<FinDisbursement>(e.Code, e.Message);
        }

        // The posted entry and each of its lines are added to the context here, so they are saved
        // in the same SaveChanges as the status change and the disbursement row.
        var entry = posted.Value!;
        db.JournalEntries.Add(entry);
        foreach (var line in entry.Lines)
            db.JournalLines.Add(line);

        contract.Status = "Active";
        contract.DisbursementJournalEntryId = entry.Id;
        var disb = new FinDisbursement
        {
            Id = Guid.NewGuid(),
            ContractId = contract.Id,
            Amount = contract.Principal,
            JournalEntryId = entry.Id,
            DisbursedAt = clock.UtcNow,
            DisbursedByUserId = userId
        };
        db.FinDisbursements.Add(disb);
        FinanceWave2Services.AddContractEvent(db, tenantId, contract.Id, "Disbursed", new { contract.Number, disb.Amount }, clock);
        await db.SaveChangesAsync(ct);
        // The snapshot update runs only after the save, as a separate call.
        await FinanceContractAccountWriter.UpsertSnapshotAsync(db, contract.Id, clock, ct);
        return Result.Ok(disb);
    }

    public async Task<Result<FinRepayment>> RepayAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        Guid userId,
        Guid contractId,
        decimal amount,
        IClock clock,
        CancellationToken ct = default)
    {
        if (amount <= 0)
            return Result.Fail<FinRepayment>("VALIDATION", "Amount must be positive.");

        var contract = await db.FinContracts.FirstOrDefaultAsync(c => c.Id == contractId, ct);
        // Repayment is accepted only on Active contracts, so it cannot come before disbursement or
        // after closing.
        if (contract is null || contract.Status != "Active")
            return Result.Fail<FinRepayment>("VALIDATION", "Active contract required.");

        // Partial installments are included alongside Open ones, ordered by sequence, so money
        // goes to the oldest unpaid installment first.
        var installments = await db.FinInstallments
            .Where(i => i.ContractId == contractId && i.Status != "Paid")
            .OrderBy(i => i.Sequence)
            .ToListAsync(ct);
        if (installments.Count == 0)
            return Result.Fail<FinRepayment>("VALIDATION", "No open installments.");

        var product = await db.FinProducts.FirstAsync(p => p.Id == contract.ProductId, ct);

        // The waterfall pays each installment's interest, then fee, then principal before moving
        // on. For instance, 300 against an installment owing 100 interest and 400 principal pays
        // all of the interest and 200 of the principal, leaving the installment Partial.
        var rem = amount;
        decimal allocPri = 0, allocInt = 0, allocFee = 0;
        foreach (var inst in installments)
        {
            if (rem <= 0)
                break;
            var interestPart = Math.Min(rem, inst.InterestDue - inst.InterestPaid);
            inst.InterestPaid += interestPart;
            rem -= interestPart;
            allocInt += interestPart;

            var feePart = Math.Min(rem, inst.FeeDue - inst.FeePaid);
            inst.FeePaid += feePart;
            rem -= feePart;
            allocFee += feePart;

            var prinPart = Math.Min(rem, inst.PrincipalDue - inst.PrincipalPaid);
            inst.PrincipalPaid += prinPart;
            rem -= prinPart;
            allocPri += prinPart;

            var due = inst.PrincipalDue + inst.InterestDue + inst.FeeDue;
            var paid = inst.PrincipalPaid + inst.InterestPaid + inst.FeePaid;
            // A shortfall of up to 0.01 still counts as Paid, which absorbs rounding in the
            // scheduled amounts.
            inst.Status = paid >= due - 0.01m ? "Paid" : "Partial";
        }

        // Outstanding principal is clamped at zero. The contract closes only when that balance is
        // within 0.01 of zero and every loaded installment is Paid.
        contract.OutstandingPrincipal = Math.Max(0, contract.OutstandingPrincipal - allocPri);
        if (contract.OutstandingPrincipal <= 0.01m && installments.All(i => i.Status == "Paid"))
            contract.Status = "Closed";

        var total = allocPri + allocInt + allocFee;
        // Principal credits the receivable, and interest and fees together credit the interest
        // income account.
        var lines = new List<JournalLineDraft>
        {
            new() { AccountCode = product.ReceivableAccountCode, Debit = 0, Credit = allocPri },
            new() { AccountCode = product.InterestIncomeAccountCode, Debit = 0, Credit = allocInt + allocFee }
        };
        // Money left after every open due is met is credited to the receivable as well, so the
        // credits always sum to the cash debit; for example, 1,000 paid against 900 due adds a 100
        // credit.
        if (amount > total)
            lines.Add(new JournalLineDraft { AccountCode = product.ReceivableAccountCode, Debit = 0, Credit = amount - total });

        // The repayment Id is generated before posting so that the journal key and the stored
        // repayment share it; each call therefore posts under a fresh key.
        var repayId = Guid.NewGuid();
        var idem = $"JE-RP-{contract.Id:N}-{repayId:N}";
        var draft = new JournalDraft
        {
            Memo = "Finance repayment " + contract.Number,
            Lines = [new JournalLineDraft { AccountCode = product.CashAccountCode, Debit = amount, Credit = 0 }, .. lines]
        };
        var posted = _journal.Post(tenantId, companyId, userId, idem, draft, clock);
        if (!posted.IsSuccess && posted.Error is { } e)
        {
            return Result.Fail<FinRepayment>(e.Code, e.Message);
        }

        var entry = posted.Value!;
        db.JournalEntries.Add(entry);
        foreach (var line in entry.Lines)
            db.JournalLines.Add(line);

        var repay = new FinRepayment
        {
            Id = repayId,
            ContractId = contract.Id,
            Amount = amount,
            AllocatedPrincipal = allocPri,
            AllocatedInterest = allocInt,
            AllocatedFee = allocFee,
            JournalEntryId = entry.Id,
            ReceivedAt = clock.UtcNow
        };
        db.FinRepayments.Add(repay);
        FinanceWave2Services.AddContractEvent(db, tenantId, contract.Id, "Repaid", new { contract.Number, repay.Amount, repay.AllocatedPrincipal, repay.AllocatedInterest }, clock);
        await db.SaveChangesAsync(ct);
        await FinanceContractAccountWriter.UpsertSnapshotAsync(db, contract.Id, clock, ct);
        return Result.Ok(repay);
    }

    public async Task<Result<FinanceEarlySettlementEngine.Quote>> QuoteEarlySettlementAsync(
        LanreRenDbContext db,
        Guid contractId,
        IClock clock,
        CancellationToken ct = default)
    {
        var contract = await db.FinContracts.FirstOrDefaultAsync(c => c.Id == contractId, ct);
        if (contract is null || contract.Status != "Active")
            return Result.Fail<FinanceEarlySettlementEngine.Quote>("VALIDATION", "Active contract required.");
        var product = await db.FinProducts.FirstAsync(p => p.Id == contract.ProductId, ct);
        // Unpaid installments, Partial included, are passed unordered; the engine computes the
        // payoff from them, today's UTC date and the product penalty percent.
        var installments = await db.FinInstallments.Where(i => i.ContractId == contractId && i.Status != "Paid").ToListAsync(ct);
        if (installments.Count == 0)
            return Result.Fail<FinanceEarlySettlementEngine.Quote>("VALIDATION", "No open installments.");
        // Today is taken from the injected clock, not the system time, so quotes follow the clock
        // given.
        var today = DateOnly.FromDateTime(clock.UtcNow.Date);
        return Result.Ok(FinanceEarlySettlementEngine.BuildQuote(contract, installments, today, product.EarlySettlementPenaltyPercent));
    }

    public async Task<Result<FinRepayment>> ExecuteEarlySettlementAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        Guid userId,
        Guid contractId,
        IClock clock,
        CancellationToken ct = default)
    {
        var quote = await QuoteEarlySettlementAsync(db, contractId, clock, ct);
        if (!quote.IsSuccess)
        {
            // A failed quote with no error attached is reported as a generic validation failure.
            var e = quote.Error ?? new Error("VALIDATION", "Quote failed.");
            return Result.Fail<FinRepayment>(e.Code, e.Message);
        }
        var q = quote.Value!;
        // The payoff runs through RepayAsync, which posts the journal, allocates the amount
        // through the waterfall and saves, before the forced closing below.
        var repay = await RepayAsync(db, tenantId, companyId, userId, contractId, q.TotalPayoff, clock, ct);
        if (!repay.IsSuccess)
            return repay;

        // Contract and installments are read again after RepayAsync has saved its own changes.
        var contract = await db.FinContracts.FirstAsync(c => c.Id == contractId, ct);
        var installments = await db.FinInstallments.Where(i => i.ContractId == contractId).ToListAsync(ct);
        // Every installment still not Paid is marked fully paid, and the contract is set to zero
        // outstanding and Closed, whatever the waterfall actually allocated.
        foreach (var i in installments.Where(i => i.Status != "Paid"))
        {
            i.PrincipalPaid = i.PrincipalDue;
            i.InterestPaid = i.InterestDue;
            i.FeePaid = i.FeeDue;
            i.Status = "Paid";
        }
        contract.OutstandingPrincipal = 0;
        contract.Status = "Closed";
        FinanceWave2Services.AddContractEvent(db, tenantId, contractId, "EarlySettled",
            new { q.TotalPayoff, q.Penalty }, clock);
        await db.SaveChangesAsync(ct);
        // This is the second snapshot update in the flow, since RepayAsync already ran one, and
        // the repayment result is returned unchanged.
        await FinanceContractAccountWriter.UpsertSnapshotAsync(db, contractId, clock, ct);
        return repay;
    }

    public async Task<Result<FinCollateral>> AttachCollateralAsync(
        LanreRenDbContext db,
        Guid tenantId,
        Guid companyId,
        string activityCode,
        Guid applicationId,
        string collateralType,
        string description,
        string? identifier,
        decimal appraisedValue,
        decimal ltvCapPercent,
        IClock clock,
        CancellationToken ct = default)
    {
        if (!IsFinanceActivity(activityCode))
            return Result.Fail<FinCollateral>("VALIDATION", "Not a finance group activity.");
        if (!FinanceGroupCapability.RequiresSecuredCollateral(activityCode))
            return Result.Fail<FinCollateral>("VALIDATION", "Activity does not use secured collateral.");
        // The application must match the activity code as well as the Id, so collateral cannot be
        // attached across activities.
        var app = await db.FinApplications.FirstOrDefaultAsync(a => a.Id == applicationId && a.ActivityCode == activityCode, ct);
        if (app is null)
            return Result.Fail<FinCollateral>("NOT_FOUND", "Application not found.");
        // Only Contracted is refused, so collateral can be added before or after the decision.
        if (app.Status == "Contracted")
            return Result.Fail<FinCollateral>("VALIDATION", "Application already contracted.");
        if (appraisedValue <= 0)
            return Result.Fail<FinCollateral>("VALIDATION", "Appraised value must be positive.");
        // A cap outside the range above 0 up to 100 falls back to 80; 0 or 120 becomes 80, while
        // 100 is kept.
        if (ltvCapPercent <= 0 || ltvCapPercent > 100)
            ltvCapPercent = 80;

        // The row is stored as Pledged, which is the status CreateContractAsync filters on when it
        // checks the LTV cap. A blank type becomes "Generic", and a blank identifier becomes null.
        var row = new FinCollateral
        {
            Id = Guid.NewGuid(),
            TenantId = tenantId,
            CompanyId = companyId,
            ActivityCode = activityCode,
            ApplicationId = applicationId,
            CollateralType = string.IsNullOrWhiteSpace(collateralType) ? "Generic" : collateralType.Trim(),
            Description = description.Trim(),
            Identifier = string.IsNullOrWhiteSpace(identifier) ? null : identifier.Trim(),
            AppraisedValue = appraisedValue,
            LtvCapPercent = ltvCapPercent,
            Status = "Pledged",
            PledgedAt = clock.UtcNow
        };
        db.FinCollaterals.Add(row);
        await db.SaveChangesAsync(ct);
        return Result.Ok(row);
    }
}
