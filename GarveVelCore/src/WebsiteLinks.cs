using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace GarveVel.Core;

/// <summary>
/// Cross-links from the installed GarveVel apps back to their product pages on
/// the website (product page, pricing, docs, support).
/// </summary>
public static class WebsiteLinks
{
    private const string MetadataKey = "GarveVelWebsiteBaseUrl";
    private const string FallbackBaseUrl = "https://garvevel.example";

    // Only these locales live under a URL path prefix (e.g. /zh-Hans/, /ja/). zh and
    // zh-Hans are equivalent, but the route currently emitted is /zh-Hans/.
    private static readonly string[] PrefixedLocales =
    {
        "zh-Hans", "zh-Hant", "ja", "ko", "de", "fr", "it", "es",
    };

    /// <summary>
    /// Resolved once on first use and cached for the process lifetime; later metadata changes are
    /// not seen.
    /// </summary>
    private static readonly Lazy<string> LazyBaseUrl = new(ResolveBaseUrl);

    /// <summary>
    /// The website's base URL. Read from the <c>GarveVelWebsiteBaseUrl</c> assembly
    /// metadata of the entry assembly.
    /// </summary>
    public static string BaseUrl => LazyBaseUrl.Value;

    /// <summary>Link to a product's documentation page, optionally anchored to a heading.</summary>
    public static string DocsUrl(string productSlug, string? anchor = null) =>
        PageUrl($"/docs/{productSlug}") + (string.IsNullOrEmpty(anchor) ? string.Empty : $"#{anchor}");

    /// <summary>Link to a product's pricing page.</summary>
    public static string PricingUrl(string productSlug) => PageUrl($"/{productSlug}/pricing");

    /// <summary>Link to a product's landing page.</summary>
    public static string ProductUrl(string productSlug) => PageUrl($"/{productSlug}");

    /// <summary>
    /// Link to the website support page, optionally prefilled with the app's product,
    /// version, and OS.
    /// </summary>
    public static string SupportUrl(
        string productSlug,
        string? version = null,
        string? os = null,
        string category = "bug")
    {
        // Every value is escaped, so a version like "1.2 beta" arrives as "1.2%20beta"; category
        // is always sent, while version and os only when non-empty.
        var query = $"?product={Uri.EscapeDataString(productSlug)}&category={Uri.EscapeDataString(category)}";
        if (!string.IsNullOrEmpty(version))
        {
            query += $"&version={Uri.EscapeDataString(version!)}";
        }
        if (!string.IsNullOrEmpty(os))
        {
            query += $"&os={Uri.EscapeDataString(os!)}";
        }

        // The locale prefix goes on the path, and the query is appended after it, e.g.
        // "{base}/de/support?product=x&category=bug".
        return PageUrl("/support") + query;
    }

    public static string EulaUrl => PageUrl("/legal/eula");

    public static string PrivacyUrl => PageUrl("/legal/privacy");

    /// <summary>Absolute URL for a website-relative API path, e.g. api/feedback.php.</summary>
    public static string ApiUrl(string relativePath) => $"{BaseUrl}/api/{relativePath.TrimStart('/')}";

    public static string PageUrl(string path) => PageUrl(path, CultureInfo.CurrentUICulture);

    /// <summary>
    /// Page URL for an explicit culture. The website's locale prefix is carried across
    /// so links stay in the app's language.
    /// </summary>
    public static string PageUrl(string path, CultureInfo culture)
    {
        var prefix = WebsiteLocale(culture);
        // With no prefix the path is appended to the base URL directly, so path must start with
        // '/', e.g. "/ja" + "/docs/x" gives "{base}/ja/docs/x".
        return prefix is null ? BaseUrl + path : $"{BaseUrl}/{prefix}{path}";
    }

    internal static string? WebsiteLocale(CultureInfo culture)
    {
        // Fall back through the parent cultures so e.g. zh-CN still maps to zh-Hans.
        for (var current = culture; !string.IsNullOrEmpty(current.Name); current = current.Parent)
        {
            // Case-insensitive match, but the canonical casing from the list is returned, so a
            // "ZH-HANT" culture still yields "/zh-Hant/".
            var prefixed = PrefixedLocales.FirstOrDefault(l =>
                string.Equals(l, current.Name, StringComparison.OrdinalIgnoreCase));
            if (prefixed is not null)
            {
                return prefixed;
            }

            // zh == zh-Hans in this site's locale routing.
            if (string.Equals(current.Name, "zh", StringComparison.OrdinalIgnoreCase))
            {
                return "zh-Hans";
            }
        }

        // The walk ends at the invariant culture (empty name); anything unmatched, English
        // included, gets unprefixed URLs.
        return null;
    }

    private static string ResolveBaseUrl()
    {
        var attribute = Assembly.GetEntryAssembly()
            ?.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == MetadataKey);

        var value = attribute?.Value;
        // A trailing slash is trimmed so the paths joined on later, which start with '/', never
        // produce "//".
        return string.IsNullOrEmpty(value)
            ? FallbackBaseUrl
            : value!.TrimEnd('/');
    }
}
