using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CyneRen;

/// <summary>
/// Runs the silent update from start to finish: wait for the old app to exit, unpack the embedded
/// setup, run it elevated, then start the updated app.
/// </summary>
internal static class SilentUpdate
{
    /// <summary>
    /// Expects "--parent-pid" followed by a positive integer somewhere in args. Any failure is
    /// thrown to the caller as an exception with a German user-facing message.
    /// </summary>
    internal static void Run(string[] args)
    {
        // The value after the flag is read by position, so "--parent-pid" as the last argument is
        // rejected by the bounds check instead of reading past the array.
        var pidIndex = Array.IndexOf(args, "--parent-pid");
        if (pidIndex < 0
            || pidIndex + 1 >= args.Length
            || !int.TryParse(args[pidIndex + 1], out var parentPid)
            || parentPid <= 0)
            throw new InvalidOperationException("Ungültiger Update-Aufruf.");
        // If the parent process is already gone, GetProcessById throws ArgumentException. That
        // counts as "closed", and the update goes on without waiting.
        try
        {
            // Disposing this handle does not touch the parent process. It only releases this
            // process's handle to it.
            using var parent = Process.GetProcessById(parentPid);
            // 90000 ms is a 90-second limit. If the old app is still running after that, nothing
            // is unpacked or installed.
            if (!parent.WaitForExit(90000))
                throw new InvalidOperationException("Die alte App konnte nicht geschlossen werden.");
        }
        catch (ArgumentException) { }

        // GetFullPath normalises the combined path, so the root and length checks below see the
        // real final form.
        var target = Path.GetFullPath(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "NORNETRA Apps"));
        // The target goes unquoted after "/D=" at the end of the setup arguments. Rejecting a
        // drive root stops the installer from being pointed at a whole drive. The 200-character
        // cap keeps the path well below classic path length limits.
        if (target == Path.GetPathRoot(target) || target.Length > 200)
            throw new InvalidOperationException("Ungültiges Installationsziel.");
        // A new GUID per run (format "N": 32 hex digits, no dashes) gives each update its own
        // folder. Leftovers from an earlier run therefore never collide with this one.
        var temp = Path.Combine(Path.GetTempPath(),
            "NORNETRA-Update-" + Guid.NewGuid().ToString("N"));
        // Created before the try so that the finally block only deletes a folder that exists and
        // belongs to this run.
        Directory.CreateDirectory(temp);
        try
        {
            // The extracted setup lives inside the per-run folder, so the recursive delete in
            // finally removes it.
            var setup = Path.Combine(temp, "NORNETRA-Update-Intern.exe");
            // The resource name must match the embedded file's manifest name exactly. A null
            // stream means the payload was not embedded and becomes a clear error.
            using (var payload = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("CyneRen.Payload.Setup.exe")
                ?? throw new InvalidOperationException("Das eingebettete Updatepaket fehlt."))
            using (var output = new FileStream(setup, FileMode.CreateNew, FileAccess.Write))
                payload.CopyTo(output);
            // UseShellExecute must be true for Verb "runas" to raise the elevation prompt. If the
            // user declines, Process.Start throws Win32Exception, which is handled below.
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = setup,
                Arguments = "/S /D=" + target,
                WorkingDirectory = temp,
                UseShellExecute = true,
                Verb = "runas"
            }) ?? throw new InvalidOperationException("Die Installation konnte nicht gestartet werden.");
            // Waits with no timeout. The exit code and the installed exe are only meaningful once
            // the setup has fully finished.
            process.WaitForExit();
            // Any non-zero exit code counts as failure, and the code is put in the message for
            // diagnosis. The app is not restarted in that case.
            if (process.ExitCode != 0)
                throw new InvalidOperationException("Update fehlgeschlagen (Code " + process.ExitCode + ").");
            // This file name must match what the setup installs into the target folder. Otherwise
            // the existence check fails even after a successful install.
            var app = Path.Combine(target,
                "NORNETRA FINANCE CONTROL PRO Demo.exe");
            // Checked before starting so a missing exe gives a FileNotFoundException that carries
            // the path, instead of a less specific launch error.
            if (!File.Exists(app))
                throw new FileNotFoundException("Die aktualisierte App fehlt.", app);
            // The returned Process is not kept. The updater does not wait for the restarted app.
            Process.Start(new ProcessStartInfo { FileName = app, UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception exception)
            when (exception.NativeErrorCode == 1223)
        {
            // The original exception is kept as InnerException, so the native error stays visible
            // to whoever logs it.
            throw new InvalidOperationException(
                "Die Windows-Administratorbestätigung wurde abgebrochen.", exception);
        }
        finally
        {
            // Cleanup errors are swallowed so that a locked or half-deleted temp folder never
            // hides the real outcome: the original exception or a successful restart.
            try { Directory.Delete(temp, true); } catch { }
        }
    }
}

/// <summary>
/// Licence texts shown before installation. The German and English versions are kept as parallel,
/// section-by-section translations, so editing one means editing the other.
/// </summary>
internal static class InstallerLicenseTexts
{
    /// <summary>
    /// Lines are joined with "\r\n" and sections are separated by a blank line. Keep that format
    /// when editing so the display layout stays consistent.
    /// </summary>
    internal const string German =
        "NORNETRA FINANCE CONTROL PRO – ENDNUTZER-LIZENZVEREINBARUNG (EULA)\r\n" +
        "Fassung: 08.11.2026 – Entwurf zur rechtlichen Prüfung\r\n\r\n" +
        "1. VERTRAGSPARTNER UND GELTUNGSBEREICH\r\nLizenzgeber ist der unter https://finance-vendor.example/datenschutz genannte Betreiber von NORNETRA FINANCE CONTROL PRO (Kontakt: support@finance-vendor.example). Diese Bedingungen regeln die Installation und Benutzung der Desktopsoftware, zunächst als sieben Tage nutzbare Demo. Für einen späteren entgeltlichen Kauf gelten zusätzlich die beim Kauf bereitgestellten Vertragsinformationen. Eine Installation ersetzt keine Bestellung.\r\n\r\n" +
        "2. EINRÄUMUNG DER NUTZUNGSRECHTE\r\nDu erhältst für die Demo eine einfache, nicht übertragbare Berechtigung, die Software im vorgesehenen Umfang zu testen. Alle nicht ausdrücklich eingeräumten Nutzungsrechte verbleiben beim jeweiligen Rechteinhaber. Soweit Drittkomponenten enthalten sind, gelten für diese die jeweiligen Lizenzbedingungen.\r\n\r\n" +
        "3. DEMO UND LIZENZAKTIVIERUNG\r\nDie Demo wird nach erfolgreicher Aktivierung für sieben Tage freigeschaltet. Für die Aktivierung werden eine E-Mail-Adresse und eine gerätebezogene Kennung verarbeitet; Details enthält die Datenschutzerklärung. Eine spätere Vollversion setzt eine gesonderte, wirksame Lizenzberechtigung voraus. Der Erwerb einer Lizenz wird nicht durch Anklicken dieser EULA ausgelöst.\r\n\r\n" +
        "4. BESTIMMUNGSGEMÄSSE VERWENDUNG\r\nALRIREN ist eine Software für persönliche Finanzaufzeichnungen, Budgets und Auswertungen. Sie erteilt keine individuelle Anlage-, Rechts-, Steuer- oder sonstige fachliche Beratung. Zahlen, Auswertungen, Prognosen und Hinweise sind vom Nutzer eigenständig auf Plausibilität zu prüfen. Die Software darf nicht als alleinige Entscheidungsgrundlage für wirtschaftlich wesentliche Maßnahmen verwendet werden.\r\n\r\n" +
        "5. FINANZDATEN, EXPORT UND SICHERUNG\r\nDie Software verarbeitet eingegebene Finanzdaten nach der jeweiligen Produktfunktion überwiegend lokal. Der Nutzer soll Daten regelmäßig sichern, Exporte kontrollieren und vor Updates eine aktuelle Sicherung anlegen. Diese Hinweise entbinden den Anbieter nicht von gesetzlichen Pflichten, insbesondere nicht von der Haftung für ihm zurechenbare Pflichtverletzungen.\r\n\r\n" +
        "6. TECHNISCHE VORAUSSETZUNGEN UND AKTUALISIERUNGEN\r\nDie für die jeweilige Version veröffentlichten Systemvoraussetzungen gelten. Notwendige Sicherheits- und Konformitätsupdates werden im gesetzlich erforderlichen Umfang bereitgestellt. Zwingende Verbraucherrechte, insbesondere nach dem Verbrauchergewährleistungsgesetz, bleiben unberührt.\r\n\r\n" +
        "RISIKOHINWEIS FÜR INSTALLATION UND NUTZUNG\r\nDie Installation und Benutzung erfolgen, soweit rechtlich zulässig, auf eigenes Risiko. Bei jeder Softwareinstallation können Kompatibilitätsprobleme, Systemabstürze, Betriebsunterbrechungen oder Datenverluste auftreten. Prüfe vorab die Systemvoraussetzungen, schließe wichtige Programme und sichere wesentliche Daten einschließlich der Finanzdaten in unabhängigen Backups. Für Schäden, die der Lizenzgeber nicht zu vertreten hat, insbesondere durch ungeeignete Geräte, fremde Software, fehlende Sicherungen oder unsachgemäße Verwendung, übernimmt er keine Verantwortung. Eine Haftung für nachweisbar vom Anbieter verursachte Schäden wird nur soweit ausgeschlossen oder beschränkt, wie dies nach zwingendem Recht zulässig ist; gesetzliche Gewährleistung und Haftung für Vorsatz, grobe Fahrlässigkeit, Personenschäden und sonstige zwingende Fälle bleiben unberührt.\r\n\r\n" +
        "7. HAFTUNG UND GEWÄHRLEISTUNG\r\nEs gelten die gesetzlichen Gewährleistungs- und Schadenersatzbestimmungen. Keine Bestimmung dieses Vertrags beschränkt die Haftung für Vorsatz, grobe Fahrlässigkeit, Personenschäden oder sonstige Fälle, in denen ein Haftungsausschluss gesetzlich unzulässig ist. Soweit gesetzlich zulässig, haftet der Anbieter nicht für Schäden, die ausschließlich aus unsachgemäßer Anwendung, eigenmächtiger Veränderung oder dem bewussten Ignorieren zutreffender Warnhinweise entstehen und nicht vom Anbieter zu vertreten sind. Eine vollständige Haftungsfreistellung wird ausdrücklich nicht vereinbart.\r\n\r\n" +
        "8. KEINE ERFOLGSZUSAGE\r\nEine bestimmte Ersparnis, Rendite, Steuerersparnis, Verfügbarkeit externer Plattformen oder ein wirtschaftlicher Erfolg wird nicht zugesagt. Gesetzliche Ansprüche wegen falscher Angaben oder mangelhafter Leistungen bleiben davon unberührt.\r\n\r\n" +
        "9. VERBOTENE HANDLUNGEN\r\nUnbefugte Weitergabe, die Verletzung von Urheberrechten und eine Umgehung technisch wirksamer Lizenzkontrollen sind untersagt, soweit gesetzliche Ausnahmen nicht eingreifen. Gesetzlich zulässige Sicherungskopien und sonstige zwingende Nutzungsrechte bleiben erhalten.\r\n\r\n" +
        "10. DATENSCHUTZ\r\nDie Datenschutzerklärung unter https://finance-vendor.example/datenschutz informiert über Datenverarbeitung und Betroffenenrechte. Die Annahme dieser EULA stellt keine gesonderte Einwilligung in optionale Datenverarbeitung oder Marketing dar.\r\n\r\n" +
        "11. VERTRAGSENDE\r\nBei Ablauf der Demo endet die zeitlich beschränkte Testberechtigung. Zwingende gesetzliche Rechte und Ansprüche bleiben unberührt. Für gekaufte Lizenzen gelten die konkret beim Kauf vereinbarten Bedingungen.\r\n\r\n" +
        "12. ANWENDBARES RECHT UND VERBRAUCHERSCHUTZ\r\nSoweit zulässig gilt österreichisches Recht. Zwingende Verbraucherschutzvorschriften, insbesondere solche am gewöhnlichen Aufenthaltsort des Verbrauchers, bleiben unberührt. Es wird kein ausschließliches Gericht für Verbraucher festgelegt.\r\n\r\n" +
        "13. ÄNDERUNGEN UND SALVATORISCHE REGELUNG\r\nÄnderungen dieser EULA gelten für bereits bestehende Verträge nicht ohne wirksame rechtliche Grundlage oder Vereinbarung. Unwirksame einzelne Regelungen werden durch die gesetzlichen Bestimmungen ersetzt; die übrigen Klauseln gelten nur, soweit sie selbst wirksam sind.\r\n\r\n" +
        "Mit der aktiven Zustimmung bestätigt der Nutzer, dass er diese EULA vor Beginn der Installation einsehen konnte und sie annimmt. Eine Checkbox ersetzt keine gesondert erforderlichen gesetzlichen Erklärungen beim Kauf.";

    /// <summary>
    /// English counterpart of German. It uses the same section numbers and the same unnumbered risk
    /// notice between sections 6 and 7.
    /// </summary>
    internal const string English =
        "NORNETRA FINANCE CONTROL PRO – END USER LICENSE AGREEMENT (EULA)\r\n" +
        "Version: 8 November 2026 – Draft subject to legal review\r\n\r\n" +
        "1. PARTIES AND SCOPE\r\nThe licensor is the operator identified at https://finance-vendor.example/datenschutz (support@finance-vendor.example). These terms govern installation and use of the desktop software, initially a seven-day trial. A later paid purchase is subject to the additional contract information presented at checkout. Installing does not constitute a purchase.\r\n\r\n" +
        "2. LICENSE GRANT\r\nFor the trial, you receive a limited, non-exclusive, non-transferable right to evaluate the software. All rights not expressly granted remain with their respective owners. Third-party components are governed by their applicable licenses.\r\n\r\n" +
        "3. TRIAL AND ACTIVATION\r\nThe trial lasts seven days after successful activation. Activation processes an email address and a device-related identifier as described in the privacy notice. The full version requires a separate valid license. Accepting this EULA does not purchase a license.\r\n\r\n" +
        "4. INTENDED USE\r\nALRIREN is intended for personal financial records, budgets and reports. It does not provide individualized investment, legal, tax or professional advice. You should check data, calculations and forecasts for accuracy and should not rely exclusively on the software for material financial decisions.\r\n\r\n" +
        "5. DATA AND BACKUPS\r\nFinancial data is generally stored locally according to the product's features. Maintain backups, verify exports and back up before installing updates. These recommendations do not remove statutory obligations or liability attributable to the provider.\r\n\r\n" +
        "6. REQUIREMENTS AND UPDATES\r\nPublished system requirements apply. Necessary security and conformity updates will be supplied to the extent required by law. Mandatory consumer rights, including statutory digital-content warranty rights, remain unaffected.\r\n\r\n" +
        "INSTALLATION AND USE AT YOUR OWN RISK\r\nTo the extent permitted by law, installation and use are at your own risk. Software installations can result in compatibility problems, system crashes, downtime or data loss. Check system requirements, close important programs and maintain independent backups, including of financial data. The licensor is not responsible for damage not attributable to it, such as damage arising from unsuitable devices, third-party software, missing backups or improper use. Liability for harm demonstrably caused by the provider is excluded or limited only to the extent permitted by mandatory law; statutory warranties and liability for intent, gross negligence, personal injury and other non-excludable matters remain unaffected.\r\n\r\n" +
        "7. LIABILITY AND WARRANTY\r\nStatutory warranty and damages provisions apply. Nothing excludes or limits liability for intent, gross negligence, personal injury or any other liability that cannot lawfully be limited. To the extent legally permitted, the provider is not responsible for loss arising solely from improper use, unauthorized modifications or deliberately ignored valid warnings where the provider is not legally at fault. No blanket waiver of liability is agreed.\r\n\r\n" +
        "8. NO PERFORMANCE GUARANTEE\r\nNo particular return, saving, tax result, availability of third-party services or economic outcome is guaranteed. Statutory remedies for defects or misleading claims remain unaffected.\r\n\r\n" +
        "9. RESTRICTED CONDUCT\r\nUnauthorized redistribution, infringement of intellectual property and unlawful circumvention of effective license protections are prohibited, subject to mandatory legal exceptions. Statutorily permitted backups and uses remain allowed.\r\n\r\n" +
        "10. PRIVACY\r\nThe notice at https://finance-vendor.example/datenschutz explains data processing and rights. Acceptance of this agreement does not constitute separate consent to optional data processing or marketing.\r\n\r\n" +
        "11. END OF TRIAL\r\nThe limited trial permission ends upon expiry. Mandatory statutory rights remain unaffected. Paid licenses are governed by the terms agreed at purchase.\r\n\r\n" +
        "12. APPLICABLE LAW\r\nAustrian law applies where legally permissible, without prejudice to mandatory consumer protections in the consumer's habitual country of residence. No exclusive consumer venue is imposed.\r\n\r\n" +
        "13. CHANGES AND SEVERABILITY\r\nChanges do not automatically amend existing agreements without a lawful basis or valid agreement. Invalid provisions are governed by applicable law; the remaining terms apply only insofar as they are valid.\r\n\r\n" +
        "By actively accepting, the user confirms having had the opportunity to read the EULA before installation. Additional declarations legally required at checkout must be obtained separately.";
}
