/*
 * Splits a plan amount into equal monthly installments, each dated the first day of its month.
 */
namespace Sage.PL.RMK.ApplicationLayer.Utils;
public static class BillingInstallmentsCalculator
{
  // The last installment takes what rounding to grosze leaves.
  public static List<BillingInstallmentCost> Calculate(decimal amount, DateTime firstMonth, int months)
  {
    var start = new DateTime(firstMonth.Year, firstMonth.Month, 1);
    // Worked example: 100.00 over 3 months gives a part of 33.33, so the installments are 33.33,
    // 33.33 and 100.00 − 66.66 = 33.34. The result divides by months, so callers must pass at
    // least 1.
    var part = Math.Round(amount / months, 2, MidpointRounding.AwayFromZero);
    return Enumerable.Range(0, months).Select(i => new BillingInstallmentCost { Month = start.AddMonths(i), Amount = i < months - 1 ? part : amount - part * (months - 1) }).ToList();
  }
}
