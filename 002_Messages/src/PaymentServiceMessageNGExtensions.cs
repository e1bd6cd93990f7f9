/*
 * Extension methods that build a parameter entry, mark it present, set its name and value, and
 * append it to an array of redirect parameters from PaymentServiceNGMessage. The RedirectParam
 * overload stores the value unchanged. The RedirectParameter overloads escape it with
 * Uri.EscapeDataString unless told not to.
 */
using System;
using Cynotor.Ng.Messaging;
using static Messages.PaymentServiceNGMessage;

namespace Messages {
    public static class PaymentServiceMessageNGExtensions
    {
        public static void AddParam(this CIEArray<RedirectParam> redirectParams, string name, string value)
        {
            var redirectParam = new RedirectParam();
            redirectParam.Present = true;
            redirectParam.Name = name;
            redirectParam.Value = value;

            redirectParams.Add(redirectParam);
        }

        public static void AddParam(this CIEArray<RedirectParameter> redirectParams, string name, int value, bool uriEscapeData = true)
        {
            AddParam(redirectParams, name, value.ToString(), uriEscapeData);
        }

        public static void AddParam(this CIEArray<RedirectParameter> redirectParams, string name, string value, bool uriEscapeData = true)
        {
            var redirectParameter = new RedirectParameter();
            redirectParameter.Present = true;
            redirectParameter.Name = name;

            if(uriEscapeData) {
                // For example "a b&c" is stored as "a%20b%26c"; a null value throws
                // ArgumentNullException here.
                redirectParameter.Value = Uri.EscapeDataString(value);
            } else {
                redirectParameter.Value = value;
            }

            redirectParams.Add(redirectParameter);
        }
    }
}
