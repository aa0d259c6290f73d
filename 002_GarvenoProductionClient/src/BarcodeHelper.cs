/*
 * Collects scanned barcodes and hands each one to the registered monitors. A barcode comes from a
 * keyboard-wedge scanner (keys typed quickly and ended by Enter, caught by a keyboard hook), from
 * a serial-port scanner (one line per barcode, ports named in setting ScannerSerialPorts, comma
 * separated) or from OnBarcodeInput (the simulated scan). BarcodeReceived is raised first; unless
 * a listener sets Handled, the monitors are asked on the UI thread, newest first, until one
 * returns true. A scanner may put its tool code before the barcode, separated by '#'
 * ("T01#MK0000436723"); ParseBarcodeWithPrefix splits the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Fenbera.Utils;
using Garveno.Client;
using Garveno.ProductionClient.Models;
using Garveno.ProductionClient.Utility.Barcode;

namespace Garveno.ProductionClient
{
    public static class BarcodeHelper
    {
        public const char PrefixSeparator = '#';

        /// <summary>
        /// A wedge scanner types much faster than a person: a longer pause between two keys starts
        /// a new barcode.
        /// </summary>
        static readonly TimeSpan MaxKeyInterval = TimeSpan.FromMilliseconds(60);
        /// <summary>
        /// The same barcode again within this time is a repeated read of one scan.
        /// </summary>
        static readonly TimeSpan RepeatInterval = TimeSpan.FromSeconds(2);
        const int MinBarcodeLength = 3;

        static readonly List<(Func<string, bool> Monitor, bool IgnoreRepeated)> monitors = new List<(Func<string, bool>, bool)>();
        static readonly List<SerialInputBuffer> serialInputs = new List<SerialInputBuffer>();
        static readonly StringBuilder keyBuffer = new StringBuilder();
        static KeyboardListener keyboardListener;
        static DateTime lastKeyTime;
        static string lastBarcode;
        static DateTime lastBarcodeTime;

        public static event BarcodeEventHandler BarcodeReceived;

        public static void Initialize()
        {
            keyboardListener = new KeyboardListener();
            keyboardListener.KeyDown += KeyboardListener_KeyDown;

            foreach (var portName in Settings.Default.Get("ScannerSerialPorts").GetArray(',').Where(p => p.Length > 0))
            {
                var input = new SerialInputBuffer(portName);
                input.LinesReceived += (s, e) => Array.ForEach(e.Lines, OnBarcodeInput);
                input.ErrorOccurred += (s, e) => Log.Default.Error($"Scanner {portName}: {(object)e.SerialError ?? e.ErrorMessage}");
                serialInputs.Add(input);
                try
                {
                    input.Open();
                }
                catch (Exception ex)
                {
                    Log.Default.Exception(ex, "Scanner " + portName);
                }
            }
        }

        public static void Exit()
        {
            keyboardListener?.Dispose();
            keyboardListener = null;
            foreach (var input in serialInputs)
            {
                input.Close();
                input.Dispose();
            }
            serialInputs.Clear();
        }

        /// <summary>
        /// Adds a monitor in front of the others. With ignoreRepeated, a repeated read of the same
        /// barcode (see RepeatInterval) is not passed to it again.
        /// </summary>
        public static void RegisterBarcodeMonitor(Func<string, bool> monitor, bool ignoreRepeated = true)
        {
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            lock (monitors)
            {
                monitors.RemoveAll(m => m.Monitor == monitor);
                monitors.Insert(0, (monitor, ignoreRepeated));
            }
        }

        public static void UnregisterBarcodeMonitor(Func<string, bool> monitor)
        {
            lock (monitors)
            {
                monitors.RemoveAll(m => m.Monitor == monitor);
            }
        }

        /// <summary>
        /// Splits "PREFIX#CODE" into the prefix and the code; a barcode without the separator has
        /// no prefix. Null, blank or a barcode with an empty code gives null.
        /// </summary>
        public static string ParseBarcodeWithPrefix(string barcode, out string prefix)
        {
            prefix = null;
            if (string.IsNullOrWhiteSpace(barcode))
                return null;
            barcode = barcode.Trim();
            var index = barcode.IndexOf(PrefixSeparator);
            if (index < 0)
                return barcode;
            prefix = barcode.Substring(0, index).Trim();
            if (prefix.Length == 0)
                prefix = null;
            var code = barcode.Substring(index + 1).Trim();
            return code.Length == 0 ? null : code;
        }

        /// <summary>
        /// Takes a barcode from any thread; it is handed on later on the UI thread.
        /// </summary>
        public static void OnBarcodeInput(string barcode)
        {
            if (string.IsNullOrWhiteSpace(barcode))
                return;
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
                dispatcher.BeginInvoke(new Action<string>(DispatchBarcode), barcode.Trim());
            else
                DispatchBarcode(barcode.Trim());
        }

        static void DispatchBarcode(string barcode)
        {
            var now = DateTime.Now;
            var repeated = barcode == lastBarcode && now - lastBarcodeTime < RepeatInterval;
            lastBarcode = barcode;
            lastBarcodeTime = now;

            var args = new BarcodeEventArgs(barcode);
            BarcodeReceived?.Invoke(null, args);
            if (args.Handled)
                return;

            (Func<string, bool> Monitor, bool IgnoreRepeated)[] current;
            lock (monitors)
            {
                current = monitors.ToArray();
            }
            foreach (var m in current)
            {
                if (repeated && m.IgnoreRepeated)
                    continue;
                try
                {
                    if (m.Monitor(barcode))
                        return;
                }
                catch (Exception ex)
                {
                    MessageHost.Default.AddMessage(ex, MessageBehaviour.Toast);
                    return;
                }
            }
        }

        static void KeyboardListener_KeyDown(object sender, RawKeyEventArgs args)
        {
            var now = DateTime.Now;
            if (now - lastKeyTime > MaxKeyInterval)
                keyBuffer.Clear();
            lastKeyTime = now;

            if (args.Key == Key.Enter)
            {
                if (keyBuffer.Length >= MinBarcodeLength)
                    OnBarcodeInput(keyBuffer.ToString());
                keyBuffer.Clear();
            }
            else
            {
                keyBuffer.Append(args.Character);
            }
        }
    }
}
