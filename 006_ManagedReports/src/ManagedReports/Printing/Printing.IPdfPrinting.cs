/*
 * Declares one operation that prints a PDF passed in as raw bytes.
 */
namespace ManagedReports.Printing {
	public interface IPdfPrinting {
		void Print(byte[] pdf);
	}
}
