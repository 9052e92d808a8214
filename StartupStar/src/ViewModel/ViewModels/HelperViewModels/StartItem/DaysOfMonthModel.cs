/*
 * Holds a set of chosen days of the month as 31 day switches plus a LastDay switch, and each
 * switch raises its own change and an AsString change when set. ToString, GetDays and SetDays
 * convert between the switches and either display text or an int array of day numbers. None of
 * these three reads or writes LastDay. SetDays only turns switches on, so loading an exact set
 * needs a model whose switches start cleared.
 */
using AbCommons.ViewModels;
using System.Collections.Generic;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    /// <summary>
    /// Every switch defaults to false, so a new model has no days chosen and ToString returns an
    /// empty string.
    /// </summary>
    public class DaysOfMonthModel : BaseViewModel
    {
        private bool _d1;
        /// <summary>
        /// Every switch follows this pattern: store the value, raise its own change, then assign
        /// AsString. The AsString setter discards the value and only raises the AsString change, so
        /// bound text re-reads ToString. Assigning the value a switch already has still raises both
        /// events.
        /// </summary>
        public bool D1 { get => _d1; set { _d1 = value; InvokePropertyChanged(nameof(D1)); AsString = ""; } }

        private bool _d2;
        public bool D2 { get => _d2; set { _d2 = value; InvokePropertyChanged(nameof(D2)); AsString = ""; } }

        private bool _d3;
        public bool D3 { get => _d3; set { _d3 = value; InvokePropertyChanged(nameof(D3)); AsString = ""; } }

        private bool _d4;
        public bool D4 { get => _d4; set { _d4 = value; InvokePropertyChanged(nameof(D4)); AsString = ""; } }

        private bool _d5;
        public bool D5 { get => _d5; set { _d5 = value; InvokePropertyChanged(nameof(D5)); AsString = ""; } }

        private bool _d6;
        public bool D6 { get => _d6; set { _d6 = value; InvokePropertyChanged(nameof(D6)); AsString = ""; } }

        private bool _d7;
        public bool D7 { get => _d7; set { _d7 = value; InvokePropertyChanged(nameof(D7)); AsString = ""; } }

        private bool _d8;
        public bool D8 { get => _d8; set { _d8 = value; InvokePropertyChanged(nameof(D8)); AsString = ""; } }

        private bool _d9;
        public bool D9 { get => _d9; set { _d9 = value; InvokePropertyChanged(nameof(D9)); AsString = ""; } }

        private bool _d10;
        public bool D10 { get => _d10; set { _d10 = value; InvokePropertyChanged(nameof(D10)); AsString = ""; } }

        private bool _d11;
        public bool D11 { get => _d11; set { _d11 = value; InvokePropertyChanged(nameof(D11)); AsString = ""; } }

        private bool _d12;
        public bool D12 { get => _d12; set { _d12 = value; InvokePropertyChanged(nameof(D12)); AsString = ""; } }

        private bool _d13;
        public bool D13 { get => _d13; set { _d13 = value; InvokePropertyChanged(nameof(D13)); AsString = ""; } }

        private bool _d14;
        public bool D14 { get => _d14; set { _d14 = value; InvokePropertyChanged(nameof(D14)); AsString = ""; } }

        private bool _d15;
        public bool D15 { get => _d15; set { _d15 = value; InvokePropertyChanged(nameof(D15)); AsString = ""; } }

        private bool _d16;
        public bool D16 { get => _d16; set { _d16 = value; InvokePropertyChanged(nameof(D16)); AsString = ""; } }

        private bool _d17;
        public bool D17 { get => _d17; set { _d17 = value; InvokePropertyChanged(nameof(D17)); AsString = ""; } }

        private bool _d18;
        public bool D18 { get => _d18; set { _d18 = value; InvokePropertyChanged(nameof(D18)); AsString = ""; } }

        private bool _d19;
        public bool D19 { get => _d19; set { _d19 = value; InvokePropertyChanged(nameof(D19)); AsString = ""; } }

        private bool _d20;
        public bool D20 { get => _d20; set { _d20 = value; InvokePropertyChanged(nameof(D20)); AsString = ""; } }

        private bool _d21;
        public bool D21 { get => _d21; set { _d21 = value; InvokePropertyChanged(nameof(D21)); AsString = ""; } }

        private bool _d22;
        public bool D22 { get => _d22; set { _d22 = value; InvokePropertyChanged(nameof(D22)); AsString = ""; } }

        private bool _d23;
        public bool D23 { get => _d23; set { _d23 = value; InvokePropertyChanged(nameof(D23)); AsString = ""; } }

        private bool _d24;
        public bool D24 { get => _d24; set { _d24 = value; InvokePropertyChanged(nameof(D24)); AsString = ""; } }

        private bool _d25;
        public bool D25 { get => _d25; set { _d25 = value; InvokePropertyChanged(nameof(D25)); AsString = ""; } }

        private bool _d26;
        public bool D26 { get => _d26; set { _d26 = value; InvokePropertyChanged(nameof(D26)); AsString = ""; } }

        private bool _d27;
        public bool D27 { get => _d27; set { _d27 = value; InvokePropertyChanged(nameof(D27)); AsString = ""; } }

        private bool _d28;
        public bool D28 { get => _d28; set { _d28 = value; InvokePropertyChanged(nameof(D28)); AsString = ""; } }

        private bool _d29;
        public bool D29 { get => _d29; set { _d29 = value; InvokePropertyChanged(nameof(D29)); AsString = ""; } }

        private bool _d30;
        public bool D30 { get => _d30; set { _d30 = value; InvokePropertyChanged(nameof(D30)); AsString = ""; } }

        private bool _d31;
        public bool D31 { get => _d31; set { _d31 = value; InvokePropertyChanged(nameof(D31)); AsString = ""; } }

        private bool _lastday;
        /// <summary>
        /// Sits alongside the day switches but outside ToString, GetDays and SetDays, so callers
        /// must read and write it separately.
        /// </summary>
        public bool LastDay { get => _lastday; set { _lastday = value; InvokePropertyChanged(nameof(LastDay)); AsString = ""; } }

        /// <summary>
        /// The getter recomputes the text from the switches on every read. The setter ignores its
        /// value and exists only so the switch setters can announce new text.
        /// </summary>
        public string AsString { get => ToString(); set => InvokePropertyChanged(nameof(AsString)); }
        public override string ToString()
        {
            // True if any of D1 to D31 is off, so the method returns "All" only when all 31 are
            // on. For example, D1 and D15 on gives "1. 15. " with a trailing space, and no days on
            // gives an empty string.
            if (!D1 || !D2 || !D3 || !D4 || !D5 || !D6 || !D7 || !D8 || !D9 || !D10 || !D11 || !D12 || !D13 || !D14 || !D15 || !D16 || !D17 || !D18 || !D19 || !D20 || !D21 || !D22 || !D23 || !D24 || !D25 || !D26 || !D27 || !D28 || !D29 || !D30 || !D31)
            {
                return (D1 ? "1. " : "") +
                    (D2 ? "2. " : "") +
                    (D3 ? "3. " : "") +
                    (D4 ? "4. " : "") +
                    (D5 ? "5. " : "") +
                    (D6 ? "6. " : "") +
                    (D7 ? "7. " : "") +
                    (D8 ? "8. " : "") +
                    (D9 ? "9. " : "") +
                    (D10 ? "10. " : "") +
                    (D11 ? "11. " : "") +
                    (D12 ? "12. " : "") +
                    (D13 ? "13. " : "") +
                    (D14 ? "14. " : "") +
                    (D15 ? "15. " : "") +
                    (D16 ? "16. " : "") +
                    (D17 ? "17. " : "") +
                    (D18 ? "18. " : "") +
                    (D19 ? "19. " : "") +
                    (D20 ? "20. " : "") +
                    (D21 ? "21. " : "") +
                    (D22 ? "22. " : "") +
                    (D23 ? "23. " : "") +
                    (D24 ? "24. " : "") +
                    (D25 ? "25. " : "") +
                    (D26 ? "26. " : "") +
                    (D27 ? "27. " : "") +
                    (D28 ? "28. " : "") +
                    (D29 ? "29. " : "") +
                    (D30 ? "30. " : "") +
                    (D31 ? "31. " : "");
            }
            // Reached only with all 31 day switches on, whatever LastDay holds.
            return "All";
        }
        /// <summary>
        /// Returns day numbers in ascending order because the checks run from 1 to 31. For example,
        /// D3 and D20 on gives [3, 20], and no days on gives an empty array.
        /// </summary>
        public int[] GetDays()
        {
            // A list is used because the count is known only after every switch has been checked.
            List<int> days = new List<int>();
            if (D1) days.Add(1);
            if (D2) days.Add(2);
            if (D3) days.Add(3);
            if (D4) days.Add(4);
            if (D5) days.Add(5);
            if (D6) days.Add(6);
            if (D7) days.Add(7);
            if (D8) days.Add(8);
            if (D9) days.Add(9);
            if (D10) days.Add(10);
            if (D11) days.Add(11);
            if (D12) days.Add(12);
            if (D13) days.Add(13);
            if (D14) days.Add(14);
            if (D15) days.Add(15);
            if (D16) days.Add(16);
            if (D17) days.Add(17);
            if (D18) days.Add(18);
            if (D19) days.Add(19);
            if (D20) days.Add(20);
            if (D21) days.Add(21);
            if (D22) days.Add(22);
            if (D23) days.Add(23);
            if (D24) days.Add(24);
            if (D25) days.Add(25);
            if (D26) days.Add(26);
            if (D27) days.Add(27);
            if (D28) days.Add(28);
            if (D29) days.Add(29);
            if (D30) days.Add(30);
            if (D31) days.Add(31);
            // ToArray builds a new array on each call, so callers can change it without touching
            // the model.
            return days.ToArray();
        }
        /// <summary>
        /// Only sets switches to true and never clears one, so days already chosen stay chosen.
        /// Numbers outside 1 to 31 match no check and are skipped, duplicates just set the same
        /// switch again, and a null array throws when foreach reads it. For example, {3, 0, 3, 40}
        /// turns on D3 alone. Each match goes through the property setter, so it raises the change
        /// events.
        /// </summary>
        public void SetDays(int[] days)
        {
            foreach (int day in days)
            {
                if (day == 1) D1 = true;
                if (day == 2) D2 = true;
                if (day == 3) D3 = true;
                if (day == 4) D4 = true;
                if (day == 5) D5 = true;
                if (day == 6) D6 = true;
                if (day == 7) D7 = true;
                if (day == 8) D8 = true;
                if (day == 9) D9 = true;
                if (day == 10) D10 = true;
                if (day == 11) D11 = true;
                if (day == 12) D12 = true;
                if (day == 13) D13 = true;
                if (day == 14) D14 = true;
                if (day == 15) D15 = true;
                if (day == 16) D16 = true;
                if (day == 17) D17 = true;
                if (day == 18) D18 = true;
                if (day == 19) D19 = true;
                if (day == 20) D20 = true;
                if (day == 21) D21 = true;
                if (day == 22) D22 = true;
                if (day == 23) D23 = true;
                if (day == 24) D24 = true;
                if (day == 25) D25 = true;
                if (day == 26) D26 = true;
                if (day == 27) D27 = true;
                if (day == 28) D28 = true;
                if (day == 29) D29 = true;
                if (day == 30) D30 = true;
                if (day == 31) D31 = true;
            }
        }
    }
}
