/*
 * WPF validation rule that checks text input as an integer, a decimal amount or a phone number,
 * chosen by ValueType, with range limits taken from Min and Max. Null or empty input passes every
 * check.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using TelteTix.Billards.Common.Util;
namespace TelteTix.Billards.PC.Common
{
    public class ValidateRule : ValidationRule
    {
        /// <summary>
        /// Held as object and converted with Convert.ToInt32 or Convert.ToDecimal on each
        /// validation. An unset null converts to 0, so with both limits unset only 0 passes the
        /// range check.
        /// </summary>
        object min, max;
        InPutTypeEnum valuetype;
        public object Min
        {
            get
            {
                return min;
            }

            set
            {
                min = value;
            }
        }

        public object Max
        {
            get
            {
                return max;
            }

            set
            {
                max = value;
            }
        }

        public InPutTypeEnum ValueType
        {
            get
            {
                return valuetype;
            }

            set
            {
                valuetype = value;
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // ValueType defaults to Integer, the first enum member, when it is not set.
            switch (ValueType)
            {
                case InPutTypeEnum.Integer:
                    return InterValueValidate(value);
                case InPutTypeEnum.Decimal:
                    return DecimalValueValidate(value);
                case InPutTypeEnum.PhoneNo:
                    return PhoneNumberValidate(value);
                default:
                    return ValidationResult.ValidResult;
            }
        }

        private ValidationResult InterValueValidate(object value)
        {
            if (value == null || value.ToString().Length == 0)
            {
                return System.Windows.Controls.ValidationResult.ValidResult;
            }
            int i;
            // The value is cast to string, and int.TryParse uses the current culture. Example:
            // with Min 1 and Max 10, the input "12" parses but fails with the range message.
            if (!int.TryParse((string)value, out i))
            {
                return new ValidationResult(false, "*请输入整数数值");
            }
            if (i < Convert.ToInt32(min) || i > Convert.ToInt32(max))
            {
                return new ValidationResult(false, string.Format("*输入的数值需介于({0} - {1})之间", min, max));
            }
            return System.Windows.Controls.ValidationResult.ValidResult;
        }
        private ValidationResult DecimalValueValidate(object value)
        {
            if (value == null || value.ToString().Length == 0)
            {
                return ValidationResult.ValidResult;
            }
            decimal d;
            if (!decimal.TryParse((string)value, out d))
            {
                return new ValidationResult(false, "*输入的金额数值格式错误");
            }
            // Bounds are inclusive: with Min 0 and Max 100, "100" passes and "100.01" fails.
            if (d < Convert.ToDecimal(min) || d > Convert.ToDecimal(max))
            {
                return new ValidationResult(false, string.Format("*输入的金额需介于({0} - {1})之间", min, max));
            }
            return ValidationResult.ValidResult;
        }

        private ValidationResult PhoneNumberValidate(object value)
        {
            if (value == null || value.ToString().Length == 0)
            {
                return ValidationResult.ValidResult;
            }
            decimal n;
            // Any text that decimal parsing accepts and that has at most 12 characters passes.
            // "123456789012" is accepted, while "1234567890123" is rejected by its length.
            if (!decimal.TryParse((string)value, out n) || value.ToString().Length > 12)
            {
                return new ValidationResult(false, "*输入的电话号码格式错误");
            }
            return ValidationResult.ValidResult;
        }

        public enum InPutTypeEnum
        {
            Integer,
            Decimal,
            PhoneNo
        }
    }
}
