/*
 * Decides whether an engineering-consulting transaction may move to Close or Post by reading its
 * JSON payload, and gives a readable reason when it may not. BlocksCycleTransition is the public
 * gate. It filters on the activity code, reads the document type with TryReadDocType, then runs a
 * chain of per-type checks; the first failure sets the reason and stops the chain. Families of
 * related types share a prefix-guarded helper that takes a required-field list from a switch or
 * from the CharterMlRequiredFields table, then checks common link fields before the type-specific
 * ones. Every field test goes through TryGetField or HasTruthyField, which parse the payload text
 * again on each call and look in the root object and in a nested payload object. The class has no
 * mutable state; the read-only charter table is its only shared data.
 */
using System.Globalization;
using System.Text.Json;
using LanreRen.Core.Activity;

namespace LanreRen.Core.Construction;

/// <summary>
/// Callers reach the policy through BlocksCycleTransition and TryReadDocType. Every other member is
/// a private predicate over the raw payload string, so the result depends only on the arguments and
/// the static table.
/// </summary>
public static class EngineeringConsultingDomainTxnPolicy
{
    /// <summary>
    /// Handles every docType that starts with eng_charter_, ignoring case, and returns false for
    /// all other types so the Close chain can move on. When it returns true, reason holds the
    /// message to show the user.
    /// </summary>
    private static bool TryEngCharterMlCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        if (!docType.StartsWith("eng_charter_", StringComparison.OrdinalIgnoreCase))
            return false;

        // Every eng_charter_ type must carry a non-empty projectId and charterAnchorMl, including
        // numbers that are not in the table. This base check runs before the lookup, so a type
        // such as eng_charter_999 can still be blocked here.
        if (!HasProjectLink(payloadJson) || !HasNonEmptyField(payloadJson, "charterAnchorMl"))
        {
            reason = "Charter ML record cannot close without Core project and charter anchor (charterAnchorMl).";
            return true;
        }

        // Types missing from the table pass once the base check succeeds. For a mapped type such
        // as eng_charter_251, the loop requires designRecordMl251 and then designRevisionMl251,
        // and the reason names the first one that is missing or empty.
        if (!CharterMlRequiredFields.TryGetValue(docType, out var required))
            return false;

        foreach (var field in required)
        {
            if (!HasNonEmptyField(payloadJson, field))
            {
                reason = $"Charter pack ({docType}) cannot close until required field {field} is set.";
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true, with reason set, when the payload fails a rule for the requested action. The
    /// payload must name its docType at the root or under payload; every field rule then reads the
    /// same payload string independently.
    /// </summary>
    public static bool BlocksCycleTransition(string? activityCode, string? action, string? payloadJson, out string? reason)
    {
        reason = null;
        // The normalized code is compared ignoring case. Any activity whose normalized code is a
        // different value is never blocked here, whatever its payload holds.
        if (!string.Equals(ActivityTaxonomy.Normalize(activityCode), "engineering_consulting",
                StringComparison.OrdinalIgnoreCase))
            return false;

        // A null action becomes an empty string and surrounding spaces are dropped. So " close "
        // reaches the Close branch, while an empty action matches neither branch and the method
        // falls through to false.
        var txnAction = action?.Trim() ?? "";
        // A payload with no readable docType is never blocked, including one that is not valid
        // JSON or whose docType is blank. Only typed documents are subject to these rules.
        if (!TryReadDocType(payloadJson, out var docType))
            return false;

        // Close checks run in a fixed order, and the first failing one sets reason and returns.
        // The docType sets they test do not overlap, so each type meets at most one effective rule
        // in this branch.
        if (string.Equals(txnAction, "Close", StringComparison.OrdinalIgnoreCase))
        {
            // A lead closes only when its qualification decision is valid. Pursue needs the extra
            // fields that LeadQualificationComplete checks; Archive, Lost and Nurture need only
            // the decision.
            if (string.Equals(docType, "bd_lead", StringComparison.OrdinalIgnoreCase) && !LeadQualificationComplete(payloadJson))
            {
                reason = "Lead cannot close until qualification decision is recorded (Pursue/Nurture/Archive/Lost) with fit scores when pursuing.";
                return true;
            }

            if (string.Equals(docType, "eng_client_profile", StringComparison.OrdinalIgnoreCase) && !ClientProfileComplete(payloadJson))
            {
                reason = "Client profile cannot close until Core party, client code, type, classification, status, country, and BD owner are set.";
                return true;
            }

            if (string.Equals(docType, "eng_client_detail", StringComparison.OrdinalIgnoreCase) && !ClientDetailComplete(payloadJson))
            {
                reason = "Client details cannot close until party, ML-001 profile ref, legal form, registered address, and KYC status are set; KYC Verified requires review date.";
                return true;
            }

            if (string.Equals(docType, "eng_needs_survey", StringComparison.OrdinalIgnoreCase) && !NeedsSurveyComplete(payloadJson))
            {
                reason = "Needs analysis cannot close until client, opportunity, survey date, site, requirements, existing conditions, services, and technical lead are recorded.";
                return true;
            }

            // Family helpers such as this one cover many docTypes at once. They return false for
            // types outside their family, so the chain simply goes on to the next check.
            if (TryEngClientCrmCloseBlocked(docType, payloadJson, out var engClientCrmReason))
            {
                reason = engClientCrmReason;
                return true;
            }

            // expectedFee must parse as a decimal greater than zero. Presence alone is not enough:
            // "0" or a blank fee still blocks the close.
            if (string.Equals(docType, "bd_opportunity", StringComparison.OrdinalIgnoreCase) && !OpportunityRegisterComplete(payloadJson))
            {
                reason = "Opportunity (ML-013) cannot close until client, opportunity name, service type, and expected fee are set.";
                return true;
            }

            if (TryEngOppRfpCloseBlocked(docType, payloadJson, out var engOppRfpReason))
            {
                reason = engOppRfpReason;
                return true;
            }

            // Close for this type needs the full register set. The Post branch below asks only for
            // ribaApproach, so a proposal can be issued before it can be closed.
            if (string.Equals(docType, "bd_technical_proposal", StringComparison.OrdinalIgnoreCase) && !TechnicalProposalRegisterComplete(payloadJson))
            {
                reason = "Technical proposal (ML-039) cannot close until client, opportunity ref, proposal title, RIBA approach, and technical lead are set.";
                return true;
            }

            if (string.Equals(docType, "bd_commercial_proposal", StringComparison.OrdinalIgnoreCase) && !CommercialProposalRegisterComplete(payloadJson))
            {
                reason = "Commercial proposal (ML-052) cannot close until client, technical ref, commercial title, fee basis, and selling price are set.";
                return true;
            }

            if (TryEngPropCommCloseBlocked(docType, payloadJson, out var engPropCommReason))
            {
                reason = engPropCommReason;
                return true;
            }

            if (string.Equals(docType, "bd_contract_negotiation", StringComparison.OrdinalIgnoreCase) && !NegotiationRegisterComplete(payloadJson))
            {
                reason = "Negotiation (ML-064) cannot close until client, commercial ref, round title, revision, and status are set.";
                return true;
            }

            if (TryEngNegAwardCloseBlocked(docType, payloadJson, out var engNegAwardReason))
            {
                reason = engNegAwardReason;
                return true;
            }

            if (TryEngContractMlCloseBlocked(docType, payloadJson, out var engContractMlReason))
            {
                reason = engContractMlReason;
                return true;
            }

            if (TryEngCharterMlCloseBlocked(docType, payloadJson, out var engCharterMlReason))
            {
                reason = engCharterMlReason;
                return true;
            }

            if (TryEngInitiationCloseBlocked(docType, payloadJson, out var engInitReason))
            {
                reason = engInitReason;
                return true;
            }

            if (TryEngMobSetupCloseBlocked(docType, payloadJson, out var engMobReason))
            {
                reason = engMobReason;
                return true;
            }

            // Either evidenceNote or evidenceAttachmentId is enough for an NCR. Inspection
            // requests are stricter and accept only evidenceNote.
            if (string.Equals(docType, "supervision_ncr", StringComparison.OrdinalIgnoreCase)
                && !HasNcrEvidence(payloadJson))
            {
                reason = "NCR cannot close without evidence (evidenceNote or evidenceAttachmentId on payload).";
                return true;
            }

            if (string.Equals(docType, "supervision_rfi", StringComparison.OrdinalIgnoreCase)
                && !HasRfiResponse(payloadJson))
            {
                reason = "RFI cannot close without issued response (responseText on payload).";
                return true;
            }

            // Design comments reuse the RFI predicate, so they also close only once responseText
            // is non-empty after trimming.
            if (string.Equals(docType, "design_comment", StringComparison.OrdinalIgnoreCase)
                && !HasRfiResponse(payloadJson))
            {
                reason = "Design comment cannot close without response (responseText on payload).";
                return true;
            }

            // The result must be Accepted or AcceptedWithComments, and there must be a non-empty
            // evidenceNote. A Rejected result blocks the close even when evidence is present.
            if (string.Equals(docType, "inspection_request", StringComparison.OrdinalIgnoreCase)
                && !InspectionAccepted(payloadJson))
            {
                reason = "Inspection request cannot close until result is Accepted or AcceptedWithComments with evidence.";
                return true;
            }
        }

        // Post rules are separate from Close rules, and an action is checked against only one of
        // the two branches. A docType with rules under Close alone, such as supervision_ncr, is
        // never blocked on Post.
        if (string.Equals(txnAction, "Post", StringComparison.OrdinalIgnoreCase))
        {
            if (string.Equals(docType, "bd_technical_proposal", StringComparison.OrdinalIgnoreCase)
                && !HasNonEmptyField(payloadJson, "ribaApproach"))
            {
                reason = "Technical proposal cannot issue without RIBA methodology (ribaApproach).";
                return true;
            }

            if (string.Equals(docType, "bd_commercial_proposal", StringComparison.OrdinalIgnoreCase)
                && !HasNonEmptyField(payloadJson, "feeBasis"))
            {
                reason = "Commercial proposal cannot issue without fee basis.";
                return true;
            }

            // Only the project link is needed to issue a contract. The eng_contract_ pack types,
            // handled by TryEngContractMlCloseBlocked, apply only on Close.
            if (string.Equals(docType, "eng_contract", StringComparison.OrdinalIgnoreCase) && !HasProjectLink(payloadJson))
            {
                reason = "Contract cannot issue without Core project link (projectId).";
                return true;
            }

            // Mobilization needs both the project link and a non-empty projectManager; missing
            // either one gives the same reason.
            if (string.Equals(docType, "eng_mobilization", StringComparison.OrdinalIgnoreCase) &&
                (!HasProjectLink(payloadJson) || !HasNonEmptyField(payloadJson, "projectManager")))
            {
                reason = "Mobilization cannot issue without Core project and PM (projectManager).";
                return true;
            }

            // Both a non-empty documentList and a truthy allDocumentsApprovedForIssue flag are
            // required. The flag is read by HasTruthyField, so only true, "true" or "yes" counts.
            if (string.Equals(docType, "doc_transmittal", StringComparison.OrdinalIgnoreCase) && !TransmittalReadyToIssue(payloadJson))
            {
                reason = "Transmittal cannot issue until all listed documents are marked approved for issue.";
                return true;
            }

            if (string.Equals(docType, "design_review", StringComparison.OrdinalIgnoreCase)
                && !DesignReviewApproved(payloadJson))
            {
                reason = "Design review cannot issue until review decision is Approved or ApprovedWithComments.";
                return true;
            }

            if (string.Equals(docType, "shop_drawing_submittal", StringComparison.OrdinalIgnoreCase)
                && !ShopDrawingApproved(payloadJson))
            {
                reason = "Shop drawing cannot issue until decision is Approved or ApprovedWithComments.";
                return true;
            }

            if (string.Equals(docType, "material_submittal", StringComparison.OrdinalIgnoreCase)
                && !MaterialSubmittalApproved(payloadJson))
            {
                reason = "Material submittal cannot issue until compliance is Approved or ApprovedAsNoted.";
                return true;
            }

            // The predicate is written as a blocking test rather than an approval test. It is true
            // only when client approval is required and has not been given.
            if (string.Equals(docType, "site_instruction", StringComparison.OrdinalIgnoreCase)
                && SiteInstructionBlocked(payloadJson))
            {
                reason = "Site instruction cannot issue until client approval is recorded when required.";
                return true;
            }

            // amount must parse as a decimal greater than zero, and expenseDescription must be
            // non-empty. For example "1,250.50" passes, while "0", "-10" or "abc" blocks the post.
            if (string.Equals(docType, "eng_project_expense", StringComparison.OrdinalIgnoreCase) &&
                (!HasPositiveDecimal(payloadJson, "amount") || !HasNonEmptyField(payloadJson, "expenseDescription")))
            {
                reason = "Project expense cannot post without positive amount and description.";
                return true;
            }

            // hours goes through the same positive-decimal test. "7.5" or a JSON number 8 passes,
            // "0" blocks, and employeeId needs only to be present.
            if (string.Equals(docType, "eng_project_timesheet", StringComparison.OrdinalIgnoreCase) &&
                (!HasPositiveDecimal(payloadJson, "hours") || !HasNonEmptyField(payloadJson, "employeeId")))
            {
                reason = "Project timesheet cannot post without employee and positive hours.";
                return true;
            }

            // scope is checked for presence only. Any non-empty text, or any non-string JSON value
            // whose text is non-empty, lets the engagement post.
            if (string.Equals(docType, "eng_consultant_engagement", StringComparison.OrdinalIgnoreCase) && !HasNonEmptyField(payloadJson, "scope"))
            {
                reason = "Consultant engagement cannot post without scope of services.";
                return true;
            }
        }

        // Actions other than Close and Post, and types that have no rule for the given action, are
        // never blocked.
        return false;
    }

    /// <summary>
    /// Each listed field must be non-empty after trimming; legalName is required here too. A JSON
    /// number or boolean counts as present, because its text form is never empty.
    /// </summary>
    private static bool ClientProfileComplete(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "clientParty")
            && HasNonEmptyField(payloadJson, "clientCode")
            && HasNonEmptyField(payloadJson, "legalName")
            && HasNonEmptyField(payloadJson, "clientType")
            && HasNonEmptyField(payloadJson, "classification")
            && HasNonEmptyField(payloadJson, "clientStatus")
            && HasNonEmptyField(payloadJson, "country")
            && HasNonEmptyField(payloadJson, "bdOwner");
    }

    /// <summary>
    /// ribaApproach is part of this set as well, so the methodology text that Post requires must
    /// still be present at close.
    /// </summary>
    private static bool TechnicalProposalRegisterComplete(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "clientParty")
            && HasNonEmptyField(payloadJson, "opportunityRef")
            && HasNonEmptyField(payloadJson, "proposalTitle")
            && HasNonEmptyField(payloadJson, "ribaApproach")
            && HasNonEmptyField(payloadJson, "technicalLead");
    }

    /// <summary>
    /// surveyDate is only tested for presence. No date parsing happens, so any non-empty text
    /// passes.
    /// </summary>
    private static bool NeedsSurveyComplete(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "clientParty")
            && HasNonEmptyField(payloadJson, "opportunityRef")
            && HasNonEmptyField(payloadJson, "surveyDate")
            && HasNonEmptyField(payloadJson, "siteAddress")
            && HasNonEmptyField(payloadJson, "clientRequirements")
            && HasNonEmptyField(payloadJson, "existingConditions")
            && HasNonEmptyField(payloadJson, "recommendedServices")
            && HasNonEmptyField(payloadJson, "technicalLead");
    }

    /// <summary>
    /// sellingPrice is the one numeric rule here. For example, 15000 as a JSON number or "15,000"
    /// as a string passes, while "0" or "(100)" blocks.
    /// </summary>
    private static bool CommercialProposalRegisterComplete(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "clientParty")
            && HasNonEmptyField(payloadJson, "technicalProposalRef")
            && HasNonEmptyField(payloadJson, "commercialProposalTitle")
            && HasNonEmptyField(payloadJson, "feeBasis")
            && HasPositiveDecimal(payloadJson, "sellingPrice");
    }

    /// <summary>
    /// revision and negotiationStatus are tested for presence only. A revision sent as the JSON
    /// number 0 still passes, because its text is "0".
    /// </summary>
    private static bool NegotiationRegisterComplete(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "clientParty")
            && HasNonEmptyField(payloadJson, "commercialProposalRef")
            && HasNonEmptyField(payloadJson, "negotiationRoundTitle")
            && HasNonEmptyField(payloadJson, "revision")
            && HasNonEmptyField(payloadJson, "negotiationStatus");
    }

    /// <summary>
    /// Covers negotiation follow-up records and award records, which share the same three link
    /// fields. It returns false for any docType missing from the switch.
    /// </summary>
    private static bool TryEngNegAwardCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        // The switch compares names exactly and case-sensitively. A differently cased name such as
        // ENG_NEG_TERMS gets null and is not blocked, unlike the case-insensitive comparisons in
        // BlocksCycleTransition.
        var required = docType switch
        {
            "eng_neg_change_request" => new[] { "changeDescription" },
            "eng_neg_revision" => new[] { "revisionCode", "revisionSummary" },
            "eng_neg_version_compare" => new[] { "baselineRevision", "compareRevision", "differences" },
            "eng_neg_terms" => new[] { "negotiatedTermsText" },
            "eng_neg_final_decision" => new[] { "finalDecision", "decisionNotes" },
            "eng_award_letter" => new[] { "letterDate", "letterBody" },
            "eng_award_record" => new[] { "awardDate", "awardedValue" },
            _ => null
        };

        if (required is null)
            return false;

        // One general reason covers every type in this family. It does not name the missing field,
        // unlike the charter check.
        if (!NegLinkedRecordComplete(payloadJson, required))
        {
            reason = $"Negotiation/award record ({docType}) cannot close until ML-064 ref, client, commercial ref, and required fields are set.";
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies to pack types that start with eng_contract_. Each maps to one or two required
    /// fields, on top of clientParty and contractRegisterRef.
    /// </summary>
    private static bool TryEngContractMlCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        if (!docType.StartsWith("eng_contract_", StringComparison.OrdinalIgnoreCase)
            || string.Equals(docType, "eng_contract", StringComparison.OrdinalIgnoreCase))
            return false;

        // The exact, case-sensitive switch applies here as well. eng_contract_value is the only
        // entry whose field is tested as a number, through the Amount rule in
        // CtrMlLinkedRecordComplete.
        var required = docType switch
        {
            "eng_contract_detail" => new[] { "contractTitle" },
            "eng_contract_scope" => new[] { "scopeNarrative" },
            "eng_contract_services" => new[] { "servicesList" },
            "eng_contract_exclusions" => new[] { "exclusionsList" },
            "eng_contract_value" => new[] { "contractValueAmount", "currencyCode" },
            "eng_contract_fees" => new[] { "feeBasis" },
            "eng_contract_fee_schedule" => new[] { "feeScheduleLines" },
            "eng_contract_payment_milestones" => new[] { "milestones" },
            "eng_contract_duration" => new[] { "commencementDate" },
            "eng_contract_client_obligations" => new[] { "clientObligations" },
            "eng_contract_consultant_obligations" => new[] { "consultantObligations" },
            "eng_contract_changes" => new[] { "changesClause" },
            "eng_contract_claims" => new[] { "claimsClause" },
            "eng_contract_suspension" => new[] { "suspensionTerms" },
            "eng_contract_bonds" => new[] { "bondsInsurance" },
            "eng_contract_review" => new[] { "reviewerEmployee" },
            "eng_contract_approval" => new[] { "approvalDecision", "approverEmployee" },
            "eng_contract_signature" => new[] { "signatureDate", "signedByConsultant" },
            _ => null
        };

        if (required is null)
            return false;

        // The reason does not say whether a link field or a pack field failed. The maintainer or
        // user has to compare the payload with both lists.
        if (!CtrMlLinkedRecordComplete(payloadJson, required))
        {
            reason = $"Contract pack ({docType}) cannot close until ML-072 ref, client, and required fields are set.";
            return true;
        }

        return false;
    }

    /// <summary>
    /// The three link fields are checked first, then each required field, and the first miss
    /// returns false. awardedValue is tested for presence only here, so "0" passes.
    /// </summary>
    private static bool NegLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "commercialProposalRef")
            || !HasNonEmptyField(payloadJson, "negotiationRef"))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Handles eng_init_ types. Beyond the link checks, each type adds between one and four
    /// required fields from the switch.
    /// </summary>
    private static bool TryEngInitiationCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        if (!docType.StartsWith("eng_init_", StringComparison.OrdinalIgnoreCase))
            return false;

        var required = docType switch
        {
            "eng_init_register" => new[] { "initiationTitle", "initiationDate", "initiationOwner", "initiationSummary" },
            "eng_init_pep" => new[] { "pepVersion", "pepScope" },
            "eng_init_imp" => new[] { "impVersion", "cdeStrategy" },
            "eng_init_org" => new[] { "orgChartBody" },
            "eng_init_meetings" => new[] { "meetingCadence", "meetingSchedule" },
            "eng_init_scope" => new[] { "confirmedScope", "scopeSignoffDate" },
            "eng_init_assumptions" => new[] { "assumptionsList" },
            "eng_init_constraints" => new[] { "constraintsList" },
            "eng_init_quality" => new[] { "qualityObjectives", "qaQcProcess" },
            "eng_init_hse" => new[] { "hsePolicy" },
            "eng_init_comms" => new[] { "commsAudience", "commsChannels" },
            "eng_init_approval" => new[] { "approvalDecision", "approverEmployee", "approvalDate" },
            "eng_init_gate" => new[] { "gateReadiness", "gateReviewNotes", "gateReviewDate" },
            _ => null
        };

        if (required is null)
            return false;

        // The reason lists the project link and references together, whichever of them is absent.
        if (!InitiationLinkedRecordComplete(payloadJson, required))
        {
            reason = $"Project initiation ({docType}) cannot close until ML-091/ML-105 refs, Core project, client, and required fields are set.";
            return true;
        }

        return false;
    }

    /// <summary>
    /// Requires clientParty, mobilizationRef, mobilizationSignoffRef and a projectId. Then it
    /// requires each listed field, stopping at the first that is missing or empty.
    /// </summary>
    private static bool InitiationLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "mobilizationRef")
            || !HasNonEmptyField(payloadJson, "mobilizationSignoffRef") || !HasProjectLink(payloadJson))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Handles eng_mob_ setup records. The switch is exact and case-sensitive, and a type not
    /// listed yields null and passes.
    /// </summary>
    private static bool TryEngMobSetupCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        if (!docType.StartsWith("eng_mob_", StringComparison.OrdinalIgnoreCase)
            || string.Equals(docType, "eng_mobilization", StringComparison.OrdinalIgnoreCase))
            return false;

        var required = docType switch
        {
            "eng_mob_charter" => new[] { "charterTitle", "projectObjectives" },
            "eng_mob_core_link" => new[] { "coreProjectCode" },
            "eng_mob_team" => new[] { "teamLead", "teamMembers" },
            "eng_mob_raci" => new[] { "raciMatrix" },
            "eng_mob_drm" => new[] { "drmBody" },
            "eng_mob_numbering" => new[] { "numberingScheme" },
            "eng_mob_cde_setup" => new[] { "cdePlatform", "folderStructure" },
            "eng_mob_comm_plan" => new[] { "communicationPlan" },
            "eng_mob_stakeholders" => new[] { "stakeholderList" },
            "eng_mob_programme_baseline" => new[] { "baselineDate", "milestoneSummary" },
            "eng_mob_billing_setup" => new[] { "feeMilestoneMap" },
            "eng_mob_risk_register" => new[] { "riskRegister" },
            "eng_mob_checklist" => new[] { "checklistItems" },
            "eng_mob_signoff" => new[] { "signoffDecision", "signoffDate", "signoffBy" },
            _ => null
        };

        if (required is null)
            return false;

        // A failed link field or a failed pack field gives the same message, so the reason does
        // not point to the field that is missing.
        if (!MobSetupLinkedRecordComplete(payloadJson, required))
        {
            reason = $"Project setup ({docType}) cannot close until ML-091/ML-072 refs, Core project, client, and required fields are set.";
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same shape as InitiationLinkedRecordComplete. Here contractRegisterRef takes the place of
    /// mobilizationSignoffRef as the second reference.
    /// </summary>
    private static bool MobSetupLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "mobilizationRef")
            || !HasNonEmptyField(payloadJson, "contractRegisterRef") || !HasProjectLink(payloadJson))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike the other linked-record helpers, this one changes the test by field name, so numeric
    /// fields must hold real values instead of just being present.
    /// </summary>
    private static bool CtrMlLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "contractRegisterRef"))
            return false;

        foreach (var field in requiredFields)
        {
            // A field whose name contains "Amount" (matched with case) must parse as a positive
            // decimal. In the contract table that is contractValueAmount: "25000" passes, while
            // "0" or "abc" blocks the close.
            if (field.Contains("Amount", StringComparison.Ordinal) || field == "awardedValue")
            {
                if (!HasPositiveDecimal(payloadJson, field))
                    return false;
            }
            else if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Two independent prefix sections. The eng_prop_ types check the technical-proposal links, and
    /// the eng_comm_ types check the commercial-proposal links.
    /// </summary>
    private static bool TryEngPropCommCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        if (docType.StartsWith("eng_prop_", StringComparison.OrdinalIgnoreCase))
        {
            var required = docType switch
            {
                "eng_prop_methodology" => new[] { "methodologyBody" },
                "eng_prop_scope" => new[] { "scopeNarrative" },
                "eng_prop_project_plan" => new[] { "planSummary" },
                "eng_prop_team" => new[] { "teamStructure" },
                "eng_prop_experience" => new[] { "relevantProjects" },
                "eng_prop_prelim_programme" => new[] { "programmeNarrative" },
                "eng_prop_quality_plan" => new[] { "qualityPlan" },
                "eng_prop_dmp" => new[] { "dmpSummary" },
                "eng_prop_supervision_plan" => new[] { "supervisionPlan" },
                "eng_prop_deliverables" => new[] { "deliverablesRegister" },
                "eng_prop_technical_review" => new[] { "reviewerEmployee" },
                "eng_prop_technical_approval" => new[] { "approvalDecision", "approverEmployee" },
                _ => Array.Empty<string>()
            };

            // Unlisted eng_prop_ types get an empty array. They skip even the link-field check, so
            // they are never blocked.
            if (required.Length > 0 && !PropLinkedRecordComplete(payloadJson, required))
            {
                reason = $"Technical proposal pack ({docType}) cannot close until ML-039 ref, client, opportunity, and required fields are set.";
                return true;
            }
        }

        // This section runs even after the eng_prop_ section, but the two prefixes cannot both
        // match one docType.
        if (docType.StartsWith("eng_comm_", StringComparison.OrdinalIgnoreCase))
        {
            var required = docType switch
            {
                "eng_comm_fee_structure" => new[] { "feeStructureNarrative" },
                "eng_comm_fee_schedule" => new[] { "scheduleLines" },
                "eng_comm_resource_cost" => new[] { "resourceCostBreakdown" },
                "eng_comm_estimated_hours" => new[] { "totalHours" },
                "eng_comm_reimbursables" => new[] { "reimbursablesPolicy" },
                "eng_comm_payment_stages" => new[] { "paymentStages" },
                "eng_comm_taxes" => new[] { "taxTreatment" },
                "eng_comm_profitability" => new[] { "expectedMarginPercent" },
                "eng_comm_review" => new[] { "commercialReviewer" },
                "eng_comm_approval" => new[] { "commercialApprovalDecision", "commercialApprover" },
                _ => Array.Empty<string>()
            };

            // Fields such as totalHours and expectedMarginPercent are checked for presence only. A
            // margin of "-5" or "n/a" still passes.
            if (required.Length > 0 && !CommLinkedRecordComplete(payloadJson, required))
            {
                reason = $"Commercial proposal pack ({docType}) cannot close until ML-052 ref, client, technical ref, and required fields are set.";
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Requires clientParty, opportunityRef and technicalProposalRef, then each field from the
    /// eng_prop_ switch.
    /// </summary>
    private static bool PropLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "opportunityRef")
            || !HasNonEmptyField(payloadJson, "technicalProposalRef"))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Requires clientParty, technicalProposalRef and commercialProposalRef, then each field from
    /// the eng_comm_ switch.
    /// </summary>
    private static bool CommLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "technicalProposalRef")
            || !HasNonEmptyField(payloadJson, "commercialProposalRef"))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// clientParty, opportunityName and serviceType need only be present. expectedFee must be a
    /// positive decimal.
    /// </summary>
    private static bool OpportunityRegisterComplete(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "clientParty")
            && HasNonEmptyField(payloadJson, "opportunityName")
            && HasNonEmptyField(payloadJson, "serviceType")
            && HasPositiveDecimal(payloadJson, "expectedFee");
    }

    /// <summary>
    /// Handles eng_opp_ and eng_rfp_ records. Each family has its own link rule; the RFP family
    /// also requires rfpNumber.
    /// </summary>
    private static bool TryEngOppRfpCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        if (docType.StartsWith("eng_opp_", StringComparison.OrdinalIgnoreCase))
        {
            var required = docType switch
            {
                "eng_opp_detail" => new[] { "opportunityTitle", "detailSummary" },
                "eng_opp_project_type" => new[] { "projectType" },
                "eng_opp_location" => new[] { "country", "city" },
                "eng_opp_description" => new[] { "projectDescription" },
                "eng_opp_requirements" => new[] { "clientRequirements" },
                "eng_opp_value" => new[] { "estimatedProjectValue", "currencyCode" },
                "eng_opp_duration" => new[] { "durationMonths" },
                "eng_opp_services" => new[] { "servicesRequired" },
                "eng_opp_disciplines" => new[] { "disciplinesRequired" },
                "eng_opp_manager" => new[] { "opportunityManager" },
                "eng_opp_competitors" => new[] { "competitorList" },
                "eng_opp_probability" => new[] { "winProbability", "probabilityRationale" },
                "eng_opp_stage" => new[] { "opportunityStage", "stageChangedOn" },
                "eng_opp_followup" => new[] { "nextAction", "actionDueDate" },
                _ => Array.Empty<string>()
            };

            // An unlisted eng_opp_ type returns straight away without a reason, which has the same
            // effect as not blocking it.
            if (required.Length == 0)
                return false;

            if (!OppLinkedRecordComplete(payloadJson, required))
            {
                reason = $"Opportunity record ({docType}) cannot close until opportunity ref, client, and required fields are set.";
                return true;
            }
        }

        // estimatedProjectValue, durationMonths and winProbability above are tested for presence
        // only, not as numbers, since they go through OppLinkedRecordComplete.
        if (docType.StartsWith("eng_rfp_", StringComparison.OrdinalIgnoreCase))
        {
            var required = docType switch
            {
                "eng_rfp_register" => new[] { "rfpTitle", "receivedDate", "bdOwner" },
                "eng_rfp_detail" => new[] { "rfpSummary" },
                "eng_rfp_scope" => new[] { "scopeText" },
                "eng_rfp_technical" => new[] { "technicalRequirements" },
                "eng_rfp_commercial" => new[] { "commercialRequirements" },
                "eng_rfp_deliverables" => new[] { "deliverablesList" },
                "eng_rfp_received_doc" => new[] { "documentTitle" },
                "eng_rfp_query" => new[] { "queryText" },
                "eng_rfp_deadline" => new[] { "submissionDeadline" },
                "eng_rfp_bid_decision" => new[] { "bidDecision", "decisionRationale" },
                _ => Array.Empty<string>()
            };

            // An unlisted eng_rfp_ type gets an empty list and is not blocked.
            if (required.Length > 0 && !RfpLinkedRecordComplete(payloadJson, required))
            {
                reason = $"RFP record ({docType}) cannot close until RFP number, opportunity ref, client, and required fields are set.";
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only clientParty and opportunityRef link an opportunity record. The rest comes from the
    /// switch in TryEngOppRfpCloseBlocked.
    /// </summary>
    private static bool OppLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "opportunityRef"))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Adds rfpNumber to the opportunity link fields. An RFP record without its number cannot
    /// close, even when all its own fields are filled.
    /// </summary>
    private static bool RfpLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "opportunityRef")
            || !HasNonEmptyField(payloadJson, "rfpNumber"))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Covers client CRM records tied to a client profile. eng_client_profile and eng_client_detail
    /// are not in this switch; they have their own checks in BlocksCycleTransition.
    /// </summary>
    private static bool TryEngClientCrmCloseBlocked(string docType, string? payloadJson, out string? reason)
    {
        reason = null;
        var required = docType switch
        {
            "eng_client_contact" => new[] { "contactParty", "contactRole" },
            "eng_client_address" => new[] { "siteName", "siteType", "country", "city", "addressLine" },
            "eng_client_legal_record" => new[] { "licenseNumber" },
            "eng_client_tax_billing" => new[] { "taxZone", "defaultPaymentTerms" },
            "eng_client_classification" => new[] { "marketSegment", "accountTier", "classificationReviewDate" },
            "eng_client_document" => new[] { "documentType", "documentTitle" },
            "eng_client_history" => new[] { "eventType", "eventDate", "eventSummary" },
            "eng_client_note" => new[] { "noteCategory", "noteText", "authorEmployee" },
            "eng_client_meeting" => new[] { "meetingSubject", "meetingDate", "attendees" },
            "eng_client_correspondence" => new[] { "direction", "correspondenceDate", "subject", "summary" },
            _ => null
        };

        if (required is null)
            return false;

        if (!EngClientLinkedRecordComplete(payloadJson, required))
        {
            reason = $"CRM record ({docType}) cannot close until Core party, ML-001 ref, and required fields are set.";
            return true;
        }

        return false;
    }

    /// <summary>
    /// Every CRM record must name both the party and the client profile it belongs to before its
    /// own required fields are checked.
    /// </summary>
    private static bool EngClientLinkedRecordComplete(string? payloadJson, string[] requiredFields)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty") || !HasNonEmptyField(payloadJson, "clientProfileRef"))
            return false;

        foreach (var field in requiredFields)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        return true;
    }

    /// <summary>
    /// The four plain fields are checked first, and any one of them missing returns false before
    /// KYC is looked at.
    /// </summary>
    private static bool ClientDetailComplete(string? payloadJson)
    {
        if (!HasNonEmptyField(payloadJson, "clientParty")
            || !HasNonEmptyField(payloadJson, "clientProfileRef")
            || !HasNonEmptyField(payloadJson, "legalForm")
            || !HasNonEmptyField(payloadJson, "registeredAddress"))
            return false;

        // TryGetField trims string values, so a kycStatus of "   " counts as missing and blocks
        // the close.
        if (!TryGetField(payloadJson, "kycStatus", out var kyc) || string.IsNullOrWhiteSpace(kyc))
            return false;

        // Only Verified, in any case, adds the need for kycReviewDate. A status such as Pending
        // closes without a review date.
        if (string.Equals(kyc, "Verified", StringComparison.OrdinalIgnoreCase)
            && !HasNonEmptyField(payloadJson, "kycReviewDate"))
            return false;

        return true;
    }

    /// <summary>
    /// Returns true when the lead may close. It reads leadDecision first and applies the fit and
    /// ownership rules only to Pursue.
    /// </summary>
    private static bool LeadQualificationComplete(string? payloadJson)
    {
        // A missing leadDecision blocks the close, and so does one that is empty after trimming.
        if (!TryGetField(payloadJson, "leadDecision", out var rawDecision) || rawDecision.Length == 0)
            return false;

        // These three decisions need nothing more, so a lead can be parked or dropped without fit
        // scores.
        if (rawDecision.Equals("Archive", StringComparison.OrdinalIgnoreCase)
            || rawDecision.Equals("Lost", StringComparison.OrdinalIgnoreCase)
            || rawDecision.Equals("Nurture", StringComparison.OrdinalIgnoreCase))
            return true;

        // Any other value, including a misspelled or numeric decision, blocks the close.
        if (!rawDecision.Equals("Pursue", StringComparison.OrdinalIgnoreCase))
            return false;

        // Conflict-of-interest confirmed blocks Pursue; nurture/archive may still close while conflict is tracked.
        if (TryGetField(payloadJson, "conflictOfInterest", out var conflict)
            && conflict.Equals("ConfirmedBlocked", StringComparison.OrdinalIgnoreCase))
            return false;

        // Fit scores are tested for presence only. A score sent as the JSON number 0 passes as
        // "0", and conflictOfInterest must be present with a value other than ConfirmedBlocked.
        var requiredForPursue = new[]
        {
            "technicalFit",
            "commercialFit",
            "resourceFit",
            "strategicFit",
            "conflictOfInterest",
            "bdOwner",
            "clientParty"
        };

        foreach (var field in requiredForPursue)
        {
            if (!HasNonEmptyField(payloadJson, field))
                return false;
        }

        // projectName is needed on top of the loop above. A Pursue lead with every fit score but
        // no projectName still cannot close.
        return HasNonEmptyField(payloadJson, "projectName")
            && (HasNonEmptyField(payloadJson, "clientParty") || HasNonEmptyField(payloadJson, "partyId"));
    }

    /// <summary>
    /// projectId may be any JSON value whose text is non-empty, so a number and a string identifier
    /// both count as a link.
    /// </summary>
    private static bool HasProjectLink(string? payloadJson) => HasNonEmptyField(payloadJson, "projectId");

    /// <summary>
    /// Returns false when inspectionResult is absent anywhere in root, payload or fields. The
    /// result is compared ignoring case.
    /// </summary>
    private static bool InspectionAccepted(string? payloadJson)
    {
        if (!TryGetField(payloadJson, "inspectionResult", out var result))
            return false;

        return (result.Equals("Accepted", StringComparison.OrdinalIgnoreCase)
                || result.Equals("AcceptedWithComments", StringComparison.OrdinalIgnoreCase))
            && HasNonEmptyField(payloadJson, "evidenceNote");
    }

    /// <summary>
    /// Accepts Approved or ApprovedWithComments, ignoring case, after trimming. Any other decision,
    /// or a missing shopDecision, blocks the issue.
    /// </summary>
    private static bool ShopDrawingApproved(string? payloadJson)
    {
        if (!TryGetField(payloadJson, "shopDecision", out var decision))
            return false;

        return decision.Equals("Approved", StringComparison.OrdinalIgnoreCase)
               || decision.Equals("ApprovedWithComments", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Material submittals accept ApprovedAsNoted rather than ApprovedWithComments, the term shop
    /// drawings and design reviews use.
    /// </summary>
    private static bool MaterialSubmittalApproved(string? payloadJson)
    {
        if (!TryGetField(payloadJson, "complianceDecision", out var decision))
            return false;

        return decision.Equals("Approved", StringComparison.OrdinalIgnoreCase)
               || decision.Equals("ApprovedAsNoted", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// When clientApprovalRequired is not truthy, the instruction is never blocked, whatever
    /// clientApproved holds.
    /// </summary>
    private static bool SiteInstructionBlocked(string? payloadJson)
    {
        if (!HasTruthyField(payloadJson, "clientApprovalRequired"))
            return false;

        // For example, required true and clientApproved "yes" lets it issue. Required "true" with
        // clientApproved false or missing blocks it.
        return !HasTruthyField(payloadJson, "clientApproved");
    }

    /// <summary>
    /// Public so callers can read the same docType this policy keys on. A true result always comes
    /// with a non-empty, trimmed docType.
    /// </summary>
    public static bool TryReadDocType(string? payloadJson, out string docType)
    {
        // docType is set to empty on every false return, so callers can use it without checking
        // the result first.
        docType = "";
        if (string.IsNullOrWhiteSpace(payloadJson))
            return false;

        try
        {
            using var document = JsonDocument.Parse(payloadJson);
            // A root that is an array or a scalar has no docType to read.
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return false;

            // A root docType wins. If it is present but empty or null, the method returns false
            // without looking under payload.
            if (document.RootElement.TryGetProperty("docType", out var direct))
            {
                docType = direct.GetString()?.Trim() ?? "";
                return docType.Length > 0;
            }

            // The nested form is used only when the root has no docType at all. Unlike
            // TryGetField, there is no lookup under fields.
            if (document.RootElement.TryGetProperty("payload", out var nested)
                && nested.ValueKind == JsonValueKind.Object
                && nested.TryGetProperty("docType", out var nestedDoc))
            {
                docType = nestedDoc.GetString()?.Trim() ?? "";
                return docType.Length > 0;
            }
        }
        catch (JsonException)
        {
            // Malformed JSON counts as having no docType, so BlocksCycleTransition lets the
            // transition through.
            return false;
        }

        return false;
    }

    /// <summary>
    /// Holds 237 entries, eng_charter_185 through eng_charter_421, each listing two fields that end
    /// with the same number as the key. Keys compare ignoring case, so ENG_CHARTER_300 finds the
    /// same pair.
    /// </summary>
    private static readonly Dictionary<string, string[]> CharterMlRequiredFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["eng_charter_185"] = new[] { "ribaOutcomeMl185", "ribaEvidenceMl185" },
        ["eng_charter_186"] = new[] { "ribaOutcomeMl186", "ribaEvidenceMl186" },
        ["eng_charter_187"] = new[] { "ribaOutcomeMl187", "ribaEvidenceMl187" },
        ["eng_charter_188"] = new[] { "ribaOutcomeMl188", "ribaEvidenceMl188" },
        ["eng_charter_189"] = new[] { "ribaOutcomeMl189", "ribaEvidenceMl189" },
        ["eng_charter_190"] = new[] { "ribaOutcomeMl190", "ribaEvidenceMl190" },
        ["eng_charter_191"] = new[] { "ribaOutcomeMl191", "ribaEvidenceMl191" },
        ["eng_charter_192"] = new[] { "ribaOutcomeMl192", "ribaEvidenceMl192" },
        ["eng_charter_193"] = new[] { "ribaOutcomeMl193", "ribaEvidenceMl193" },
        ["eng_charter_194"] = new[] { "ribaOutcomeMl194", "ribaEvidenceMl194" },
        ["eng_charter_195"] = new[] { "ribaOutcomeMl195", "ribaEvidenceMl195" },
        ["eng_charter_196"] = new[] { "ribaOutcomeMl196", "ribaEvidenceMl196" },
        ["eng_charter_197"] = new[] { "ribaOutcomeMl197", "ribaEvidenceMl197" },
        ["eng_charter_198"] = new[] { "ribaOutcomeMl198", "ribaEvidenceMl198" },
        ["eng_charter_199"] = new[] { "ribaOutcomeMl199", "ribaEvidenceMl199" },
        ["eng_charter_200"] = new[] { "ribaOutcomeMl200", "ribaEvidenceMl200" },
        ["eng_charter_201"] = new[] { "ribaOutcomeMl201", "ribaEvidenceMl201" },
        ["eng_charter_202"] = new[] { "ribaOutcomeMl202", "ribaEvidenceMl202" },
        ["eng_charter_203"] = new[] { "ribaOutcomeMl203", "ribaEvidenceMl203" },
        ["eng_charter_204"] = new[] { "ribaOutcomeMl204", "ribaEvidenceMl204" },
        ["eng_charter_205"] = new[] { "ribaOutcomeMl205", "ribaEvidenceMl205" },
        ["eng_charter_206"] = new[] { "ribaOutcomeMl206", "ribaEvidenceMl206" },
        ["eng_charter_207"] = new[] { "ribaOutcomeMl207", "ribaEvidenceMl207" },
        ["eng_charter_208"] = new[] { "ribaOutcomeMl208", "ribaEvidenceMl208" },
        ["eng_charter_209"] = new[] { "ribaOutcomeMl209", "ribaEvidenceMl209" },
        ["eng_charter_210"] = new[] { "ribaOutcomeMl210", "ribaEvidenceMl210" },
        ["eng_charter_211"] = new[] { "ribaOutcomeMl211", "ribaEvidenceMl211" },
        ["eng_charter_212"] = new[] { "ribaOutcomeMl212", "ribaEvidenceMl212" },
        ["eng_charter_213"] = new[] { "ribaOutcomeMl213", "ribaEvidenceMl213" },
        ["eng_charter_214"] = new[] { "ribaOutcomeMl214", "ribaEvidenceMl214" },
        ["eng_charter_215"] = new[] { "ribaOutcomeMl215", "ribaEvidenceMl215" },
        ["eng_charter_216"] = new[] { "ribaOutcomeMl216", "ribaEvidenceMl216" },
        ["eng_charter_217"] = new[] { "ribaOutcomeMl217", "ribaEvidenceMl217" },
        ["eng_charter_218"] = new[] { "ribaOutcomeMl218", "ribaEvidenceMl218" },
        ["eng_charter_219"] = new[] { "ribaOutcomeMl219", "ribaEvidenceMl219" },
        ["eng_charter_220"] = new[] { "ribaOutcomeMl220", "ribaEvidenceMl220" },
        ["eng_charter_221"] = new[] { "ribaOutcomeMl221", "ribaEvidenceMl221" },
        ["eng_charter_222"] = new[] { "ribaOutcomeMl222", "ribaEvidenceMl222" },
        ["eng_charter_223"] = new[] { "ribaOutcomeMl223", "ribaEvidenceMl223" },
        ["eng_charter_224"] = new[] { "ribaOutcomeMl224", "ribaEvidenceMl224" },
        ["eng_charter_225"] = new[] { "ribaOutcomeMl225", "ribaEvidenceMl225" },
        ["eng_charter_226"] = new[] { "ribaOutcomeMl226", "ribaEvidenceMl226" },
        ["eng_charter_227"] = new[] { "ribaOutcomeMl227", "ribaEvidenceMl227" },
        ["eng_charter_228"] = new[] { "ribaOutcomeMl228", "ribaEvidenceMl228" },
        ["eng_charter_229"] = new[] { "ribaOutcomeMl229", "ribaEvidenceMl229" },
        ["eng_charter_230"] = new[] { "ribaOutcomeMl230", "ribaEvidenceMl230" },
        ["eng_charter_231"] = new[] { "ribaOutcomeMl231", "ribaEvidenceMl231" },
        ["eng_charter_232"] = new[] { "ribaOutcomeMl232", "ribaEvidenceMl232" },
        ["eng_charter_233"] = new[] { "ribaOutcomeMl233", "ribaEvidenceMl233" },
        ["eng_charter_234"] = new[] { "ribaOutcomeMl234", "ribaEvidenceMl234" },
        ["eng_charter_235"] = new[] { "ribaOutcomeMl235", "ribaEvidenceMl235" },
        ["eng_charter_236"] = new[] { "ribaOutcomeMl236", "ribaEvidenceMl236" },
        ["eng_charter_237"] = new[] { "ribaOutcomeMl237", "ribaEvidenceMl237" },
        ["eng_charter_238"] = new[] { "ribaOutcomeMl238", "ribaEvidenceMl238" },
        ["eng_charter_239"] = new[] { "ribaOutcomeMl239", "ribaEvidenceMl239" },
        ["eng_charter_240"] = new[] { "ribaOutcomeMl240", "ribaEvidenceMl240" },
        ["eng_charter_241"] = new[] { "ribaOutcomeMl241", "ribaEvidenceMl241" },
        ["eng_charter_242"] = new[] { "ribaOutcomeMl242", "ribaEvidenceMl242" },
        ["eng_charter_243"] = new[] { "ribaOutcomeMl243", "ribaEvidenceMl243" },
        ["eng_charter_244"] = new[] { "ribaOutcomeMl244", "ribaEvidenceMl244" },
        ["eng_charter_245"] = new[] { "ribaOutcomeMl245", "ribaEvidenceMl245" },
        ["eng_charter_246"] = new[] { "ribaOutcomeMl246", "ribaEvidenceMl246" },
        ["eng_charter_247"] = new[] { "ribaOutcomeMl247", "ribaEvidenceMl247" },
        ["eng_charter_248"] = new[] { "ribaOutcomeMl248", "ribaEvidenceMl248" },
        ["eng_charter_249"] = new[] { "ribaOutcomeMl249", "ribaEvidenceMl249" },
        ["eng_charter_250"] = new[] { "ribaOutcomeMl250", "ribaEvidenceMl250" },
        ["eng_charter_251"] = new[] { "designRecordMl251", "designRevisionMl251" },
        ["eng_charter_252"] = new[] { "designRecordMl252", "designRevisionMl252" },
        ["eng_charter_253"] = new[] { "designRecordMl253", "designRevisionMl253" },
        ["eng_charter_254"] = new[] { "designRecordMl254", "designRevisionMl254" },
        ["eng_charter_255"] = new[] { "designRecordMl255", "designRevisionMl255" },
        ["eng_charter_256"] = new[] { "designRecordMl256", "designRevisionMl256" },
        ["eng_charter_257"] = new[] { "designRecordMl257", "designRevisionMl257" },
        ["eng_charter_258"] = new[] { "designRecordMl258", "designRevisionMl258" },
        ["eng_charter_259"] = new[] { "designRecordMl259", "designRevisionMl259" },
        ["eng_charter_260"] = new[] { "designRecordMl260", "designRevisionMl260" },
        ["eng_charter_261"] = new[] { "designRecordMl261", "designRevisionMl261" },
        ["eng_charter_262"] = new[] { "designRecordMl262", "designRevisionMl262" },
        ["eng_charter_263"] = new[] { "designRecordMl263", "designRevisionMl263" },
        ["eng_charter_264"] = new[] { "designRecordMl264", "designRevisionMl264" },
        ["eng_charter_265"] = new[] { "designRecordMl265", "designRevisionMl265" },
        ["eng_charter_266"] = new[] { "designRecordMl266", "designRevisionMl266" },
        ["eng_charter_267"] = new[] { "designRecordMl267", "designRevisionMl267" },
        ["eng_charter_268"] = new[] { "designRecordMl268", "designRevisionMl268" },
        ["eng_charter_269"] = new[] { "designRecordMl269", "designRevisionMl269" },
        ["eng_charter_270"] = new[] { "designRecordMl270", "designRevisionMl270" },
        ["eng_charter_271"] = new[] { "designRecordMl271", "designRevisionMl271" },
        ["eng_charter_272"] = new[] { "designRecordMl272", "designRevisionMl272" },
        ["eng_charter_273"] = new[] { "designRecordMl273", "designRevisionMl273" },
        ["eng_charter_274"] = new[] { "designRecordMl274", "designRevisionMl274" },
        ["eng_charter_275"] = new[] { "designRecordMl275", "designRevisionMl275" },
        ["eng_charter_276"] = new[] { "designRecordMl276", "designRevisionMl276" },
        ["eng_charter_277"] = new[] { "designRecordMl277", "designRevisionMl277" },
        ["eng_charter_278"] = new[] { "designRecordMl278", "designRevisionMl278" },
        ["eng_charter_279"] = new[] { "designRecordMl279", "designRevisionMl279" },
        ["eng_charter_280"] = new[] { "designRecordMl280", "designRevisionMl280" },
        ["eng_charter_281"] = new[] { "designRecordMl281", "designRevisionMl281" },
        ["eng_charter_282"] = new[] { "designRecordMl282", "designRevisionMl282" },
        ["eng_charter_283"] = new[] { "designRecordMl283", "designRevisionMl283" },
        ["eng_charter_284"] = new[] { "designRecordMl284", "designRevisionMl284" },
        ["eng_charter_285"] = new[] { "designRecordMl285", "designRevisionMl285" },
        ["eng_charter_286"] = new[] { "designRecordMl286", "designRevisionMl286" },
        ["eng_charter_287"] = new[] { "designRecordMl287", "designRevisionMl287" },
        ["eng_charter_288"] = new[] { "designRecordMl288", "designRevisionMl288" },
        ["eng_charter_289"] = new[] { "designRecordMl289", "designRevisionMl289" },
        ["eng_charter_290"] = new[] { "designRecordMl290", "designRevisionMl290" },
        ["eng_charter_291"] = new[] { "siteRecordMl291", "siteImpactMl291" },
        ["eng_charter_292"] = new[] { "siteRecordMl292", "siteImpactMl292" },
        ["eng_charter_293"] = new[] { "siteRecordMl293", "siteImpactMl293" },
        ["eng_charter_294"] = new[] { "siteRecordMl294", "siteImpactMl294" },
        ["eng_charter_295"] = new[] { "siteRecordMl295", "siteImpactMl295" },
        ["eng_charter_296"] = new[] { "siteRecordMl296", "siteImpactMl296" },
        ["eng_charter_297"] = new[] { "siteRecordMl297", "siteImpactMl297" },
        ["eng_charter_298"] = new[] { "siteRecordMl298", "siteImpactMl298" },
        ["eng_charter_299"] = new[] { "siteRecordMl299", "siteImpactMl299" },
        ["eng_charter_300"] = new[] { "siteRecordMl300", "siteImpactMl300" },
        ["eng_charter_301"] = new[] { "siteRecordMl301", "siteImpactMl301" },
        ["eng_charter_302"] = new[] { "siteRecordMl302", "siteImpactMl302" },
        ["eng_charter_303"] = new[] { "siteRecordMl303", "siteImpactMl303" },
        ["eng_charter_304"] = new[] { "siteRecordMl304", "siteImpactMl304" },
        ["eng_charter_305"] = new[] { "siteRecordMl305", "siteImpactMl305" },
        ["eng_charter_306"] = new[] { "siteRecordMl306", "siteImpactMl306" },
        ["eng_charter_307"] = new[] { "siteRecordMl307", "siteImpactMl307" },
        ["eng_charter_308"] = new[] { "siteRecordMl308", "siteImpactMl308" },
        ["eng_charter_309"] = new[] { "siteRecordMl309", "siteImpactMl309" },
        ["eng_charter_310"] = new[] { "siteRecordMl310", "siteImpactMl310" },
        ["eng_charter_311"] = new[] { "siteRecordMl311", "siteImpactMl311" },
        ["eng_charter_312"] = new[] { "siteRecordMl312", "siteImpactMl312" },
        ["eng_charter_313"] = new[] { "siteRecordMl313", "siteImpactMl313" },
        ["eng_charter_314"] = new[] { "siteRecordMl314", "siteImpactMl314" },
        ["eng_charter_315"] = new[] { "siteRecordMl315", "siteImpactMl315" },
        ["eng_charter_316"] = new[] { "siteRecordMl316", "siteImpactMl316" },
        ["eng_charter_317"] = new[] { "siteRecordMl317", "siteImpactMl317" },
        ["eng_charter_318"] = new[] { "siteRecordMl318", "siteImpactMl318" },
        ["eng_charter_319"] = new[] { "siteRecordMl319", "siteImpactMl319" },
        ["eng_charter_320"] = new[] { "siteRecordMl320", "siteImpactMl320" },
        ["eng_charter_321"] = new[] { "siteRecordMl321", "siteImpactMl321" },
        ["eng_charter_322"] = new[] { "siteRecordMl322", "siteImpactMl322" },
        ["eng_charter_323"] = new[] { "siteRecordMl323", "siteImpactMl323" },
        ["eng_charter_324"] = new[] { "siteRecordMl324", "siteImpactMl324" },
        ["eng_charter_325"] = new[] { "siteRecordMl325", "siteImpactMl325" },
        ["eng_charter_326"] = new[] { "siteRecordMl326", "siteImpactMl326" },
        ["eng_charter_327"] = new[] { "siteRecordMl327", "siteImpactMl327" },
        ["eng_charter_328"] = new[] { "siteRecordMl328", "siteImpactMl328" },
        ["eng_charter_329"] = new[] { "siteRecordMl329", "siteImpactMl329" },
        ["eng_charter_330"] = new[] { "siteRecordMl330", "siteImpactMl330" },
        ["eng_charter_331"] = new[] { "siteRecordMl331", "siteImpactMl331" },
        ["eng_charter_332"] = new[] { "siteRecordMl332", "siteImpactMl332" },
        ["eng_charter_333"] = new[] { "siteRecordMl333", "siteImpactMl333" },
        ["eng_charter_334"] = new[] { "siteRecordMl334", "siteImpactMl334" },
        ["eng_charter_335"] = new[] { "siteRecordMl335", "siteImpactMl335" },
        ["eng_charter_336"] = new[] { "siteRecordMl336", "siteImpactMl336" },
        ["eng_charter_337"] = new[] { "siteRecordMl337", "siteImpactMl337" },
        ["eng_charter_338"] = new[] { "siteRecordMl338", "siteImpactMl338" },
        ["eng_charter_339"] = new[] { "siteRecordMl339", "siteImpactMl339" },
        ["eng_charter_340"] = new[] { "siteRecordMl340", "siteImpactMl340" },
        ["eng_charter_341"] = new[] { "siteRecordMl341", "siteImpactMl341" },
        ["eng_charter_342"] = new[] { "siteRecordMl342", "siteImpactMl342" },
        ["eng_charter_343"] = new[] { "commercialLineMl343", "commercialStatusMl343" },
        ["eng_charter_344"] = new[] { "commercialLineMl344", "commercialStatusMl344" },
        ["eng_charter_345"] = new[] { "commercialLineMl345", "commercialStatusMl345" },
        ["eng_charter_346"] = new[] { "commercialLineMl346", "commercialStatusMl346" },
        ["eng_charter_347"] = new[] { "commercialLineMl347", "commercialStatusMl347" },
        ["eng_charter_348"] = new[] { "commercialLineMl348", "commercialStatusMl348" },
        ["eng_charter_349"] = new[] { "commercialLineMl349", "commercialStatusMl349" },
        ["eng_charter_350"] = new[] { "commercialLineMl350", "commercialStatusMl350" },
        ["eng_charter_351"] = new[] { "commercialLineMl351", "commercialStatusMl351" },
        ["eng_charter_352"] = new[] { "commercialLineMl352", "commercialStatusMl352" },
        ["eng_charter_353"] = new[] { "commercialLineMl353", "commercialStatusMl353" },
        ["eng_charter_354"] = new[] { "commercialLineMl354", "commercialStatusMl354" },
        ["eng_charter_355"] = new[] { "commercialLineMl355", "commercialStatusMl355" },
        ["eng_charter_356"] = new[] { "commercialLineMl356", "commercialStatusMl356" },
        ["eng_charter_357"] = new[] { "commercialLineMl357", "commercialStatusMl357" },
        ["eng_charter_358"] = new[] { "commercialLineMl358", "commercialStatusMl358" },
        ["eng_charter_359"] = new[] { "commercialLineMl359", "commercialStatusMl359" },
        ["eng_charter_360"] = new[] { "commercialLineMl360", "commercialStatusMl360" },
        ["eng_charter_361"] = new[] { "commercialLineMl361", "commercialStatusMl361" },
        ["eng_charter_362"] = new[] { "commercialLineMl362", "commercialStatusMl362" },
        ["eng_charter_363"] = new[] { "commercialLineMl363", "commercialStatusMl363" },
        ["eng_charter_364"] = new[] { "closeoutRecordMl364", "closeoutSignoffMl364" },
        ["eng_charter_365"] = new[] { "closeoutRecordMl365", "closeoutSignoffMl365" },
        ["eng_charter_366"] = new[] { "closeoutRecordMl366", "closeoutSignoffMl366" },
        ["eng_charter_367"] = new[] { "closeoutRecordMl367", "closeoutSignoffMl367" },
        ["eng_charter_368"] = new[] { "closeoutRecordMl368", "closeoutSignoffMl368" },
        ["eng_charter_369"] = new[] { "closeoutRecordMl369", "closeoutSignoffMl369" },
        ["eng_charter_370"] = new[] { "archiveRecordMl370", "archiveRetentionMl370" },
        ["eng_charter_371"] = new[] { "archiveRecordMl371", "archiveRetentionMl371" },
        ["eng_charter_372"] = new[] { "archiveRecordMl372", "archiveRetentionMl372" },
        ["eng_charter_373"] = new[] { "archiveRecordMl373", "archiveRetentionMl373" },
        ["eng_charter_374"] = new[] { "archiveRecordMl374", "archiveRetentionMl374" },
        ["eng_charter_375"] = new[] { "archiveRecordMl375", "archiveRetentionMl375" },
        ["eng_charter_376"] = new[] { "archiveRecordMl376", "archiveRetentionMl376" },
        ["eng_charter_377"] = new[] { "archiveRecordMl377", "archiveRetentionMl377" },
        ["eng_charter_378"] = new[] { "archiveRecordMl378", "archiveRetentionMl378" },
        ["eng_charter_379"] = new[] { "archiveRecordMl379", "archiveRetentionMl379" },
        ["eng_charter_380"] = new[] { "archiveRecordMl380", "archiveRetentionMl380" },
        ["eng_charter_381"] = new[] { "archiveRecordMl381", "archiveRetentionMl381" },
        ["eng_charter_382"] = new[] { "archiveRecordMl382", "archiveRetentionMl382" },
        ["eng_charter_383"] = new[] { "archiveRecordMl383", "archiveRetentionMl383" },
        ["eng_charter_384"] = new[] { "archiveRecordMl384", "archiveRetentionMl384" },
        ["eng_charter_385"] = new[] { "archiveRecordMl385", "archiveRetentionMl385" },
        ["eng_charter_386"] = new[] { "archiveRecordMl386", "archiveRetentionMl386" },
        ["eng_charter_387"] = new[] { "archiveRecordMl387", "archiveRetentionMl387" },
        ["eng_charter_388"] = new[] { "archiveRecordMl388", "archiveRetentionMl388" },
        ["eng_charter_389"] = new[] { "archiveRecordMl389", "archiveRetentionMl389" },
        ["eng_charter_390"] = new[] { "archiveRecordMl390", "archiveRetentionMl390" },
        ["eng_charter_391"] = new[] { "archiveRecordMl391", "archiveRetentionMl391" },
        ["eng_charter_392"] = new[] { "archiveRecordMl392", "archiveRetentionMl392" },
        ["eng_charter_393"] = new[] { "archiveRecordMl393", "archiveRetentionMl393" },
        ["eng_charter_394"] = new[] { "archiveRecordMl394", "archiveRetentionMl394" },
        ["eng_charter_395"] = new[] { "archiveRecordMl395", "archiveRetentionMl395" },
        ["eng_charter_396"] = new[] { "archiveRecordMl396", "archiveRetentionMl396" },
        ["eng_charter_397"] = new[] { "archiveRecordMl397", "archiveRetentionMl397" },
        ["eng_charter_398"] = new[] { "archiveRecordMl398", "archiveRetentionMl398" },
        ["eng_charter_399"] = new[] { "archiveRecordMl399", "archiveRetentionMl399" },
        ["eng_charter_400"] = new[] { "archiveRecordMl400", "archiveRetentionMl400" },
        ["eng_charter_401"] = new[] { "archiveRecordMl401", "archiveRetentionMl401" },
        ["eng_charter_402"] = new[] { "archiveRecordMl402", "archiveRetentionMl402" },
        ["eng_charter_403"] = new[] { "archiveRecordMl403", "archiveRetentionMl403" },
        ["eng_charter_404"] = new[] { "archiveRecordMl404", "archiveRetentionMl404" },
        ["eng_charter_405"] = new[] { "archiveRecordMl405", "archiveRetentionMl405" },
        ["eng_charter_406"] = new[] { "archiveRecordMl406", "archiveRetentionMl406" },
        ["eng_charter_407"] = new[] { "archiveRecordMl407", "archiveRetentionMl407" },
        ["eng_charter_408"] = new[] { "archiveRecordMl408", "archiveRetentionMl408" },
        ["eng_charter_409"] = new[] { "archiveRecordMl409", "archiveRetentionMl409" },
        ["eng_charter_410"] = new[] { "archiveRecordMl410", "archiveRetentionMl410" },
        ["eng_charter_411"] = new[] { "archiveRecordMl411", "archiveRetentionMl411" },
        ["eng_charter_412"] = new[] { "archiveRecordMl412", "archiveRetentionMl412" },
        ["eng_charter_413"] = new[] { "archiveRecordMl413", "archiveRetentionMl413" },
        ["eng_charter_414"] = new[] { "archiveRecordMl414", "archiveRetentionMl414" },
        ["eng_charter_415"] = new[] { "archiveRecordMl415", "archiveRetentionMl415" },
        ["eng_charter_416"] = new[] { "archiveRecordMl416", "archiveRetentionMl416" },
        ["eng_charter_417"] = new[] { "archiveRecordMl417", "archiveRetentionMl417" },
        ["eng_charter_418"] = new[] { "archiveRecordMl418", "archiveRetentionMl418" },
        ["eng_charter_419"] = new[] { "archiveRecordMl419", "archiveRetentionMl419" },
        ["eng_charter_420"] = new[] { "archiveRecordMl420", "archiveRetentionMl420" },
        ["eng_charter_421"] = new[] { "archiveRecordMl421", "archiveRetentionMl421" },
    };

    /// <summary>
    /// Either field is enough. Both are tested through HasNonEmptyField, so an attachment id sent
    /// as a number also counts.
    /// </summary>
    private static bool HasNcrEvidence(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "evidenceNote")
               || HasNonEmptyField(payloadJson, "evidenceAttachmentId");
    }

    /// <summary>
    /// Shared by RFIs and design comments. Only a non-empty responseText counts as a response.
    /// </summary>
    private static bool HasRfiResponse(string? payloadJson)
    {
        return HasNonEmptyField(payloadJson, "responseText");
    }

    /// <summary>
    /// Both conditions must hold. A truthy approval flag with no documentList still blocks the
    /// issue.
    /// </summary>
    private static bool TransmittalReadyToIssue(string? payloadJson)
    {
        // A non-string list counts when its JSON text is non-empty. That includes an empty array,
        // whose text is "[]".
        if (!HasNonEmptyField(payloadJson, "documentList"))
            return false;

        // The flag must be JSON true or the string "true" or "yes" in any case. The number 1 does
        // not count.
        return HasTruthyField(payloadJson, "allDocumentsApprovedForIssue");
    }

    /// <summary>
    /// reviewDecision is trimmed and compared ignoring case. A missing decision returns false and
    /// blocks the issue.
    /// </summary>
    private static bool DesignReviewApproved(string? payloadJson)
    {
        if (!TryGetField(payloadJson, "reviewDecision", out var decision))
            return false;

        return decision.Equals("Approved", StringComparison.OrdinalIgnoreCase)
               || decision.Equals("ApprovedWithComments", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A string counts when it has at least one character after trimming. Other JSON kinds count
    /// when their text is non-empty, so false, 0 and [] all pass, while null does not.
    /// </summary>
    private static bool HasNonEmptyField(string? payloadJson, string name)
    {
        return TryGetField(payloadJson, name, out var value) && value.Length > 0;
    }

    /// <summary>
    /// Returns false for a missing field or an empty one, and for text that does not parse as a
    /// number.
    /// </summary>
    private static bool HasPositiveDecimal(string? payloadJson, string name)
    {
        if (!TryGetField(payloadJson, name, out var raw) || raw.Length == 0)
            return false;

        // NumberStyles.Any with the invariant culture accepts thousands commas, signs, parentheses
        // and exponents. So "1,000" and "1e3" give 1000 and pass, while "(5)" gives -5 and fails.
        return decimal.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out var amount) && amount > 0;
    }

    /// <summary>
    /// Unlike TryGetField, this reads only the root and nested payload objects, never fields.
    /// String values are not trimmed, so " yes" counts as false.
    /// </summary>
    private static bool HasTruthyField(string? payloadJson, string name)
    {
        if (string.IsNullOrWhiteSpace(payloadJson))
            return false;

        try
        {
            using var document = JsonDocument.Parse(payloadJson);
            // The first match from TryGetProperty is used, so a root value hides a different value
            // under payload.
            if (TryGetProperty(document.RootElement, name, out var element))
            {
                // Only JSON true and the strings "true" or "yes" count. Numbers, false, null and
                // other strings all give false.
                return element.ValueKind switch
                {
                    JsonValueKind.True => true,
                    JsonValueKind.String => string.Equals(element.GetString(), "true", StringComparison.OrdinalIgnoreCase)
                                          || string.Equals(element.GetString(), "yes", StringComparison.OrdinalIgnoreCase),
                    _ => false
                };
            }
        }
        catch (JsonException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Lookup order is root, then root.payload, then root.fields; the first hit wins even if it is
    /// empty. Strings are trimmed, while numbers, booleans and objects become their raw JSON text,
    /// so 0 yields "0" and a JSON null yields "" and counts as absent for HasNonEmptyField. Values
    /// under "fields" are converted the same way.
    /// </summary>
    private static bool TryGetField(string? payloadJson, string name, out string value)
    {
        value = "";
        if (string.IsNullOrWhiteSpace(payloadJson))
            return false;

        try
        {
            // The whole payload is parsed again on every call, so a check over five fields parses
            // the same text five times.
            using var document = JsonDocument.Parse(payloadJson);
            if (TryGetProperty(document.RootElement, name, out var element))
            {
                // A match in root or payload returns here, even when its value is empty. So an
                // empty root value hides a filled one under fields.
                value = element.ValueKind == JsonValueKind.String
                    ? element.GetString()?.Trim() ?? ""
                    : element.ToString();
                return true;
            }

            // fields is consulted only after root and payload both miss, and only when it is
            // itself an object at the root level.
            if (document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("fields", out var fields)
                && fields.ValueKind == JsonValueKind.Object
                && fields.TryGetProperty(name, out var fieldValue))
            {
                value = fieldValue.ValueKind == JsonValueKind.String
                    ? fieldValue.GetString()?.Trim() ?? ""
                    : fieldValue.ToString();
                return true;
            }
        }
        catch (JsonException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// The root property is checked first, then the same name inside a payload object. A root value
    /// wins when both exist.
    /// </summary>
    private static bool TryGetProperty(JsonElement root, string name, out JsonElement element)
    {
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out element))
            return true;

        // A root or "payload" that is not a JSON object, such as a string or array, has no
        // properties to read.
        if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("payload", out var payload)
            && payload.ValueKind == JsonValueKind.Object && payload.TryGetProperty(name, out element))
            return true;

        // The out element is reset to default so callers never see a partly set value after a
        // miss.
        element = default;
        return false;
    }
}
