/*
 * Pairs a database connection string with the name of its provider.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace LanreRen.Infrastructure.Persistence;

public sealed record DatabaseConnectionSettings(string ConnectionString, string Provider);
