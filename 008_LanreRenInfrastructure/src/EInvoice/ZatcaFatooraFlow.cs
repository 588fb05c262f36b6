/*
 * Defines the two ZATCA Fatoora submission flows, simplified reporting and standard clearance.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using LanreRen.Core.EInvoice;
using Microsoft.Extensions.Http;

namespace LanreRen.Infrastructure.EInvoice;

public enum ZatcaFatooraFlow
{
    SimplifiedReporting,
    StandardClearance,
}
