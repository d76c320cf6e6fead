/*
 * Serves a GET endpoint under plc that binds an API key to a press and answers with a fixed
 * confirmation page. The press number from the route does two jobs: it selects the press record,
 * which is created when absent, and it fills the page's placeholder, so the page names the press
 * whose key was just set. The API is looked up from the website singleton each time it is used,
 * and the controller holds no state of its own between requests.
 */
using Selmelio.Sitepages.CMS;
using Microsoft.AspNetCore.Mvc;

namespace PlcServer.Controllers
{
    /// <summary>
    /// ApiController makes binding failures, such as a non-numeric id segment, come back as a 400
    /// response before Connect runs.
    /// </summary>
    [ApiController]
    [Route("plc")]
    public class PlcController : ControllerBase
    {
        /// <summary>
        /// This is a verbatim string, so each doubled quote becomes a single quote in the output.
        /// The only dynamic part is the {PressNumber} token in the heading, which Connect fills in.
        /// The styling, the "Status: Online" line and the "Last updated just now" text are fixed
        /// and are not computed from the press's real state.
        /// </summary>
        private const string PressConnectedHtml = @"<!DOCTYPE html>
<html lang=""en"">
<head>
    <meta charset=""UTF-8"" />
    <title>Press Connected</title>
    <meta name=""viewport"" content=""width=device-width, initial-scale=1"" />
    <style>
        :root {
            --bg-gradient-start: #0f172a;
            --bg-gradient-end: #020617;
            --card-bg: #020617;
            --accent: #22c55e;
            --accent-soft: rgba(34, 197, 94, 0.18);
            --text-main: #f9fafb;
            --text-muted: #9ca3af;
            --ring: rgba(148, 163, 184, 0.5);
            --shadow-soft: 0 24px 60px rgba(15, 23, 42, 0.8);
        }

        * {
            box-sizing: border-box;
        }

        body {
            margin: 0;
            min-height: 100vh;
            font-family: system-ui, -apple-system, BlinkMacSystemFont, ""Segoe UI"",
                sans-serif;
            display: flex;
            align-items: center;
            justify-content: center;
            background: radial-gradient(
                    circle at top,
                    rgba(56, 189, 248, 0.18),
                    transparent 55%
                ),
                radial-gradient(
                    circle at bottom,
                    rgba(52, 211, 153, 0.18),
                    transparent 55%
                ),
                linear-gradient(135deg, var(--bg-gradient-start), var(--bg-gradient-end));
            color: var(--text-main);
            padding: 1.5rem;
        }

        .card {
            position: relative;
            max-width: 460px;
            width: 100%;
            background: radial-gradient(
                    circle at top left,
                    rgba(56, 189, 248, 0.08),
                    transparent 55%
                ),
                radial-gradient(
                    circle at bottom right,
                    rgba(52, 211, 153, 0.08),
                    transparent 55%
                ),
                var(--card-bg);
            border-radius: 1.5rem;
            padding: 2.25rem 2rem 2rem;
            box-shadow: var(--shadow-soft);
            border: 1px solid rgba(148, 163, 184, 0.35);
            backdrop-filter: blur(18px);
        }

        .glow-ring {
            position: absolute;
            inset: -1px;
            border-radius: inherit;
            border: 1px solid transparent;
            background:
                linear-gradient(var(--card-bg), var(--card-bg)) padding-box,
                radial-gradient(circle at top left, #22c55e, #0ea5e9) border-box;
            opacity: 0.3;
            pointer-events: none;
        }

        .badge {
            display: inline-flex;
            align-items: center;
            gap: 0.4rem;
            padding: 0.25rem 0.65rem;
            border-radius: 999px;
            font-size: 0.72rem;
            text-transform: uppercase;
            letter-spacing: 0.09em;
            background: rgba(15, 23, 42, 0.9);
            border: 1px solid rgba(148, 163, 184, 0.6);
            color: var(--text-muted);
        }

        .badge-dot {
            width: 8px;
            height: 8px;
            border-radius: 999px;
            background: var(--accent);
            box-shadow: 0 0 0 6px var(--accent-soft);
        }

        .icon-circle {
            margin-top: 1.4rem;
            width: 64px;
            height: 64px;
            border-radius: 999px;
            display: flex;
            align-items: center;
            justify-content: center;
            background: radial-gradient(circle at 30% 0, #4ade80, #22c55e);
            box-shadow:
                0 0 0 6px var(--accent-soft),
                0 18px 35px rgba(22, 163, 74, 0.55);
        }

        .icon-circle svg {
            width: 32px;
            height: 32px;
            stroke: white;
            stroke-width: 2.4;
            fill: none;
        }

        h1 {
            margin: 1.6rem 0 0.5rem;
            font-size: clamp(1.5rem, 2vw + 1rem, 1.9rem);
            letter-spacing: 0.02em;
        }

        .highlight {
            color: var(--accent);
        }

        p {
            margin: 0 0 1.75rem;
            font-size: 0.95rem;
            line-height: 1.6;
            color: var(--text-muted);
        }

        .meta {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 1rem;
            font-size: 0.8rem;
            color: var(--text-muted);
            border-top: 1px solid rgba(51, 65, 85, 0.9);
            padding-top: 1rem;
            margin-top: 1.25rem;
        }

        .meta span {
            display: inline-flex;
            align-items: center;
            gap: 0.35rem;
            white-space: nowrap;
        }

        .meta-pill {
            border-radius: 999px;
            border: 1px solid rgba(148, 163, 184, 0.5);
            padding: 0.35rem 0.7rem;
            background: rgba(15, 23, 42, 0.9);
        }

        .meta-dot {
            width: 6px;
            height: 6px;
            border-radius: 999px;
            background: var(--accent);
        }

        @media (max-width: 480px) {
            .card {
                padding: 1.75rem 1.35rem 1.5rem;
                border-radius: 1.25rem;
            }

            .icon-circle {
                width: 56px;
                height: 56px;
            }

            .meta {
                flex-direction: column;
                align-items: flex-start;
            }
        }
    </style>
</head>
<body>
    <main class=""card"" role=""status"" aria-live=""polite"">
        <div class=""glow-ring""></div>

        <div class=""badge"">
            <span class=""badge-dot""></span>
            Connected
        </div>

        <div class=""icon-circle"" aria-hidden=""true"">
            <svg viewBox=""0 0 24 24"">
                <path d=""M5 13l4 4L19 7"" />
            </svg>
        </div>

        <h1>
            Press <span class=""highlight"">{PressNumber}</span><br />
            has been connected successfully.
        </h1>

        <p>
            You can safely close this window or return to your dashboard.
            The connection is now active and ready to use.
        </p>

        <div class=""meta"">
            <span>
                <span class=""meta-dot""></span>
                Status: Online
            </span>
            <span class=""meta-pill"">Last updated just now</span>
        </div>
    </main>
</body>
</html>
";

        /// <summary>
        /// This is read through Website.INSTANCE on every access rather than cached, so each
        /// request sees whatever API the website currently returns.
        /// </summary>
        private static API API => Selmelio.Sitepages.CMS.Website.INSTANCE.PlcServerAPI();

        /// <summary>
        /// Example: GET plc/7/connect/abc binds id = 7 and key = "abc".
        /// </summary>
        [HttpGet("{id}/connect/{key}")]
        public IActionResult Connect(int id, string key)
        {
            // Only the id is passed, so the press number is the sole key used to find or create
            // the press.
            var press = API.Presses.GetOrCreate(id);
            // Plain assignment replaces any key set earlier for this press. If connect is called
            // again for id 7 with a different key, only the newest key remains.
            press.APIKey = key;

            // The route id, not a value read back from the press, is handed in as the PressNumber
            // value for the page's token. The text/html content type makes the browser render the
            // page rather than show the markup as text.
            return Content(PressConnectedHtml.ReplacePlaceholder("PressNumber", id), "text/html");
        }
    }
}
