// Stand-in for Mono.Android: DigitsKeyListener accepts digits, and a sign and a decimal point when asked to.
using System.Text;

namespace Android.Text.Method
{
    public class DigitsKeyListener : IKeyListener
    {
        DigitsKeyListener(bool sign, bool @decimal)
        {
            Sign = sign;
            Decimal = @decimal;
        }

        public bool Sign { get; }

        public bool Decimal { get; }

        public InputTypes InputType
        {
            get
            {
                var type = InputTypes.ClassNumber;
                if (Sign)
                    type |= InputTypes.NumberFlagSigned;
                if (Decimal)
                    type |= InputTypes.NumberFlagDecimal;
                return type;
            }
        }

        public string Filter(string typed)
        {
            var accepted = new StringBuilder();
            foreach (var key in typed)
            {
                if (char.IsDigit(key))
                    accepted.Append(key);
                else if (Sign && (key == '-' || key == '+') && accepted.Length == 0)
                    accepted.Append(key);
                else if (Decimal && key == '.' && accepted.ToString().IndexOf('.') < 0)
                    accepted.Append(key);
            }
            return accepted.ToString();
        }

        /// <summary>
        /// This stub makes a new listener on each call, whereas Android hands back one cached
        /// instance for each pair of sign and decimal.
        /// </summary>
        public static DigitsKeyListener GetInstance(bool sign, bool @decimal)
        {
            return new DigitsKeyListener(sign, @decimal);
        }

        public override string ToString()
        {
            return "digits" + (Sign ? ", sign" : "") + (Decimal ? ", decimal point" : "");
        }
    }
}
