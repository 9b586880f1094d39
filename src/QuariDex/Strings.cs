/*
 * Holds two key-to-text tables, one Thai and one English, and looks up interface text by a
 * language code and a key. T fills `{name}` placeholders from pairs the caller passes in. Only the
 * exact code "en" selects English, and every other code, null included, selects Thai. A lookup
 * falls back from the chosen table to Thai and then to the key itself, so a missing entry shows
 * its key instead of failing. Has checks the chosen table only, with no fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuariDex
{
    /// <summary>
    /// Bilingual interface text.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Thai table, which also serves as the fallback for any key missing from English and for
        /// every language code other than "en". Keys are grouped by dotted prefixes such as sel.,
        /// styles., status., err., sides. and update. The err. keys use hyphenated codes. Braced
        /// names such as {n}, {w}, {h}, {r}, {s}, {v} and {code} are placeholders filled by T.
        /// </summary>
        private static readonly Dictionary<string, string> Th = new Dictionary<string, string>
        {
            ["sel.title"] = "ชิ้นงานที่เลือก",
            ["sel.nodoc"] = "เปิดไฟล์งานก่อน",
            ["sel.none"] = "ยังไม่ได้เลือก — คลิกเลือกข้อความหรือรูปทรงในไฟล์",
            ["sel.count"] = "เลือก {n} ชิ้น · {w} × {h} มม.",
            ["warn.strokeOnly"] = "มี {n} ชิ้นที่มีแต่เส้นขอบ ไม่มีสีพื้น — จะไม่ขึ้นบนเว็บ (ใส่สีพื้น หรือ Object → Convert Outline to Object)",
            ["warn.raster"] = "ข้ามรูปภาพพิกเซล {n} ชิ้น — เว็บใช้ได้เฉพาะเวกเตอร์",
            ["warn.hidden"] = "ข้ามชิ้นที่ซ่อนอยู่ {n} ชิ้น",

            ["styles.title"] = "เลือกฟังก์ชั่น",
            ["styles.search"] = "ค้นหาฟังก์ชั่น…",
            ["styles.loading"] = "กำลังโหลดรายชื่อฟังก์ชั่น…",
            ["styles.error"] = "โหลดรายชื่อฟังก์ชั่นไม่ได้ — ตรวจอินเทอร์เน็ต",
            ["styles.retry"] = "ลองใหม่",
            ["styles.empty"] = "ไม่พบฟังก์ชั่นที่ค้นหา",

            ["send"] = "ส่งเข้า Jalrivia3D",
            ["send.needStyle"] = "เลือกฟังก์ชั่นก่อนส่ง",
            ["status.exporting"] = "กำลังแปลงงานเป็นเส้น…",
            ["status.uploading"] = "กำลังส่งงาน…",
            ["status.opened"] = "เปิดเว็บแล้ว — งานรออยู่บนเว็บ 30 นาที",
            ["status.skipped"] = "ส่งแล้ว (ข้ามรูปภาพ {r} · เส้นขอบล้วน {s} · ชิ้นซ่อน {h})",

            ["err.no-document"] = "เปิดไฟล์งานก่อน",
            ["err.nothing-selected"] = "ยังไม่ได้เลือกชิ้นงาน",
            ["err.nothing-to-send"] = "ไม่มีชิ้นที่ส่งได้ — รูปภาพ/เส้นขอบล้วน/ชิ้นซ่อนถูกข้ามหมด",
            ["err.svg-too-large"] = "ไฟล์ใหญ่เกิน 5 MB — ลดจุดของเส้น หรือส่งทีละส่วน",
            ["err.too-many-requests"] = "ส่งถี่เกินไป รอสักครู่แล้วลองใหม่",
            ["err.network"] = "เชื่อมต่อเซิร์ฟเวอร์ไม่ได้ — ตรวจอินเทอร์เน็ต",
            ["err.bad-style"] = "ฟังก์ชั่นนี้ไม่รับไฟล์งาน — เลือกฟังก์ชั่นอื่น",
            ["err.plugin-outdated"] = "ปลั๊กอินรุ่นนี้เก่าเกินไป — กดปุ่ม อัปเดตเวอร์ชั่น ด้านล่าง",

            ["sides.title"] = "ลายหน้า / หลัง (ตู้ไฟ 2 หน้า)",
            ["sides.hint"] = "เลือกชิ้นหน้า → กด \"ใช้ชิ้นที่เลือก\" แถวหน้า · เลือกชิ้นหลัง → กดแถวหลัง · แล้วกดส่ง",
            ["sides.front"] = "หน้า",
            ["sides.back"] = "หลัง",
            ["sides.use"] = "ใช้ชิ้นที่เลือก",
            ["sides.clear"] = "ล้าง",
            ["sides.frontLive"] = "ยังไม่ได้เลือก — ตอนส่งใช้ชิ้นที่เลือกอยู่",
            ["sides.backSame"] = "ยังไม่ได้เลือก — หลังเหมือนหน้า (กลับด้านให้เอง)",
            ["sides.set"] = "✓ {w} × {h} มม.",

            ["status.capturing"] = "กำลังเก็บลายที่เลือก…",
            ["admin.on"] = "โหมดแอดมิน — เห็นฟังก์ชั่นที่ยังทดสอบอยู่ (พิมพ์ admin อีกครั้งเพื่อปิด)",
            ["admin.off"] = "ปิดโหมดแอดมินแล้ว",
            ["err.back-not-supported"] = "ฟังก์ชั่นนี้ไม่มีหน้าหลัง — ล้างลายหลังก่อนส่ง",
            ["err.generic"] = "ส่งไม่สำเร็จ ({code})",

            ["update.available"] = "มีรุ่นใหม่ v{v}",
            ["update.required"] = "ต้องอัปเดตเป็น v{v} ก่อนส่งงาน",
            ["update.latest"] = "รุ่นล่าสุดแล้ว",
            ["update.button"] = "อัปเดตเวอร์ชั่น",
        };

        /// <summary>
        /// English table. A key present here but absent from Thai resolves for "en", but every
        /// other language code would then show the raw key. Keep both tables in step.
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            ["sel.title"] = "Selection",
            ["sel.nodoc"] = "Open a document first",
            ["sel.none"] = "Nothing selected — select text or shapes in your document",
            ["sel.count"] = "{n} selected · {w} × {h} mm",
            ["warn.strokeOnly"] = "{n} item(s) have an outline but no fill — they will not appear on the web (add a fill, or Object → Convert Outline to Object)",
            ["warn.raster"] = "Skipping {n} bitmap(s) — only vector artwork is used",
            ["warn.hidden"] = "Skipping {n} hidden item(s)",

            ["styles.title"] = "Choose a style",
            ["styles.search"] = "Search styles…",
            ["styles.loading"] = "Loading styles…",
            ["styles.error"] = "Could not load styles — check your connection",
            ["styles.retry"] = "Retry",
            ["styles.empty"] = "No matching style",

            ["send"] = "Send to Jalrivia3D",
            ["send.needStyle"] = "Choose a style first",
            ["status.exporting"] = "Converting artwork to curves…",
            ["status.uploading"] = "Sending…",
            ["status.opened"] = "Opened in your browser — the artwork waits there for 30 minutes",
            ["status.skipped"] = "Sent (skipped bitmaps {r} · outline-only {s} · hidden {h})",

            ["err.no-document"] = "Open a document first",
            ["err.nothing-selected"] = "Nothing selected",
            ["err.nothing-to-send"] = "Nothing to send — bitmaps, outline-only and hidden items are all skipped",
            ["err.svg-too-large"] = "File is larger than 5 MB — reduce nodes or send in parts",
            ["err.too-many-requests"] = "Too many sends — wait a moment and try again",
            ["err.network"] = "Cannot reach the server — check your connection",
            ["err.bad-style"] = "This style does not accept artwork — choose another",
            ["err.plugin-outdated"] = "This plugin version is too old — press Update version below",

            ["sides.title"] = "Front / back artwork (2-sided light box)",
            ["sides.hint"] = "Select the front → press \"Use selection\" on Front · select the back → press it on Back · then Send",
            ["sides.front"] = "Front",
            ["sides.back"] = "Back",
            ["sides.use"] = "Use selection",
            ["sides.clear"] = "Clear",
            ["sides.frontLive"] = "Not set — the current selection is sent",
            ["sides.backSame"] = "Not set — back mirrors the front",
            ["sides.set"] = "✓ {w} × {h} mm",

            ["status.capturing"] = "Capturing the selection…",
            ["admin.on"] = "Admin mode — test functions shown (type admin again to turn off)",
            ["admin.off"] = "Admin mode off",
            ["err.back-not-supported"] = "This function has no back side — clear the back artwork first",
            ["err.generic"] = "Send failed ({code})",

            ["update.available"] = "New version v{v}",
            ["update.required"] = "Update to v{v} before sending",
            ["update.latest"] = "Up to date",
            ["update.button"] = "Update version",
        };

        /// <summary>
        /// Returns the text for key in lang, with each (k, v) pair replacing "{k}". Example:
        /// T("en", "sel.count", ("n", 3), ("w", 12.5), ("h", 40)) finds "{n} selected · {w} × {h}
        /// mm" and returns "3 selected · 12.5 × 40 mm".
        /// </summary>
        public static string T(string lang, string key, params (string k, object v)[] vars)
        {
            string value;
            // The comparison is ordinal and case-sensitive, so "EN" or "en-US" select the Thai
            // table.
            if (!(lang == "en" ? En : Th).TryGetValue(key, out value))
            {
                // Second lookup in Thai, so an English request for a key that exists only in Thai
                // yields Thai text rather than the key.
                if (!Th.TryGetValue(key, out value))
                {
                    // The last resort returns the key itself, which keeps a misspelt key visible
                    // on screen instead of throwing.
                    value = key;
                }
            }

            // Pairs are applied in the order given, and each replaces every occurrence of its
            // placeholder. A placeholder with no matching pair stays in the output as literal
            // "{name}".
            foreach (var pair in vars)
            {
                // Invariant culture keeps "." as the decimal separator whatever the machine's
                // regional settings are. A null value becomes an empty string.
                value = value.Replace("{" + pair.k + "}", Convert.ToString(pair.v, CultureInfo.InvariantCulture));
            }

            return value;
        }

        /// <summary>
        /// Checks only the chosen table, without the Thai or key fallback, so Has("en", k) can be
        /// false while T("en", k) still returns Thai text.
        /// </summary>
        public static bool Has(string lang, string key)
        {
            return (lang == "en" ? En : Th).ContainsKey(key);
        }
    }
}
