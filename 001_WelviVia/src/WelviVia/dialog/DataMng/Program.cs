/*
 * Console entry point that runs ExcelHelper on a fixed test workbook, unpacking it into an unzip
 * folder beside it, then waits for a key.
 */
using System;


namespace WelviVia.dialog.DataMng
{
	class Program
	{
		static void Main(string[] args)
		{


			string xlspath = "E:/test/excel-test/";
			string file1 = System.IO.Path.Combine(xlspath, "test.xlsx");

            ExcelHelper excelHelper = new ExcelHelper(System.IO.Path.Combine(xlspath, "unzip"));
            excelHelper.ExcelToString(file1);
			  Console.ReadKey();
		}
	}
}
