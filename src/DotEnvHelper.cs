/*
 * Generates the secrets and connection settings for a new project and writes them twice: as a .env
 * file in the source directory for Docker Compose, and as appsettings.Local.json inside the Web
 * project. Setup creates one database password and one signing secret and hands the same values to
 * both writers, so the two files agree. The database name and user come from ProjectName through
 * GetDbUser, which each writer calls on its own and which gives the same result each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Melrinix.X.R2D2;
public class DotEnvHelper
{
    /// <summary>
    /// Alphabet for random strings; it holds 61 characters, and each random byte is mapped into it
    /// by taking the byte modulo that length.
    /// </summary>
    private const string Chars = "0123456789abcdefghijklmnopqrsuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public string ProjectName { get; init; } = string.Empty;
    public string SourceDirectory { get; init; }
        = string.Empty;
    public bool HasReact { get; init; }

    public void Setup()
    {
        var dbPassword = GenerateRandomString();
        var secret = GenerateRandomString(128);
        WriteDotEnv(dbPassword, secret);
        WriteLocalAppSettings(dbPassword, secret);
    }

    private void WriteDotEnv(string dbPassword, string secret)
    {
        WriteDotEnv(GetLines(dbPassword, secret));
    }

    private void WriteDotEnv(IEnumerable<string> lines)
    {
        File.WriteAllLines(Path.Join(this.SourceDirectory, ".env"), lines);
    }

    private IEnumerable<string> GetLines(
        string dbPassword,
        string secret
    )
    {
        var dbUser = GetDbUser();
        // The database name is the derived user plus "_db". DB_HOST names the db host for the
        // compose setup, while the local settings below use localhost with the same port, user and
        // password.
        return new List<string>(){
                $"COMPOSE_PROJECT_NAME={ProjectName}",
                $"EXPOSED_PORT=18699",
                $"DB_NAME={dbUser}_db",
                $"DB_USER={dbUser}",
                $"DB_HOST=db",
                $"DB_PORT=5432",
                $"DB_PASSWORD={dbPassword}",
                 "JWT_SETTINGS_URL=https://users.platform.example/api/v1/settings",
                $"SECRET={secret}",
                 "KAFKA_CONNECTION_STRING=kafka.platform.example:9092"
            };
    }

    /// <summary>
    /// Turns the project name into a database identifier: lowercase, every non letter or digit
    /// becomes an underscore, and a leading digit gets an underscore prefix. Example:
    /// "Melrinix.X.Shop" gives "melrinix_x_shop".
    /// </summary>
    private string GetDbUser()
    {
        var dbUser = "";
        var lowercase = ProjectName.ToLower();
        for (int i = 0; i < lowercase.Length; i++)
        {
            var currentC = lowercase[i];
            if (Char.IsLetterOrDigit(currentC))
            {
                // Only the very first character can get the prefix: "1shop" traces to "_" then
                // "_1", giving "_1shop".
                if (Char.IsDigit(currentC) && dbUser.Length == 0)
                {
                    dbUser += "_";
                }
                dbUser += currentC;
                continue;
            }
            dbUser += "_";
        }
        return dbUser;
    }

    private void WriteLocalAppSettings(string dbPassword, string secret)
    {
        var dbUser = GetDbUser();
        var localAppSettings = new
        {
            ConnectionStrings = new
            {
                DefaultConnection = $"Server=localhost;Port=5432;Database={dbUser}_db;User Id={dbUser};Password={dbPassword};",
                Kafka = "kafka.platform.example:9092"
            },
            Serilog = new
            {
                WriteTo = new
                {
                    Args = new
                    {
                        serverUrl = @"http://0.0.0.0:18699"
                    }
                }
            },
            JwtSettings = new
            {
                SettingsUrl = @"https://users.platform.example/api/v1/settings"
            },
            Secret = secret
        };
        var serialized = JsonSerializer.Serialize(localAppSettings, new JsonSerializerOptions()
        {
            WriteIndented = true
        });
        // The Web project folder sits under backend when a frontend exists; Path.Join skips the
        // empty segment otherwise. That folder must already exist, since File.WriteAllText does
        // not create directories.
        File.WriteAllText(Path.Join(this.SourceDirectory, HasReact ? "backend" : "", $"{ProjectName}.Web", "appsettings.Local.json"), serialized);
    }

    private static string GenerateRandomString(int length = 64)
    {
        // Bytes come from the cryptographic generator, one character per byte, so the default
        // gives 64 characters. Example: byte 200 gives 200 % 61 = 17, the character at index 17.
        var bytes = RandomNumberGenerator.GetBytes(length);
        var sb = new StringBuilder(length);
        foreach (var b in bytes)
        {
            sb.Append(Chars[b % Chars.Length]);
        }
        return sb.ToString();
    }
}
