using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Velsabex.Services.Interfaces;
using Velsabex.Utils;
using JalriTo;
using Dapper;
using MimeMapping;

namespace Velsabex.Services
{
    /// <summary>
    /// Класс, обеспечивающий связь методов работы с файлами
    /// и текущей БД
    /// </summary>
    public class FilesCrudService : 
	    BaseCrudService<FileModel>, 
	    IFilesCrudService
    {
		/// <summary>
		/// MIME-тип откреплённой подписи ЭП (.sig)
		/// </summary>
		public const string SignedDocumentSignatureMime = "application/pkcs7-signature";

		public override async Task<bool> DeleteAsync(int id, IDbTransaction transaction = null)
		{
			// The record is read before it is deleted because the storage path is built from its
			// Created and Id, which cannot be read once the row is gone.
			var file = await GetAsync(id, transaction);
			var result = await base.DeleteAsync(id, transaction);

			// The disk file is removed only after the row delete succeeds, so a failed delete
			// leaves the record and its body together. A missing file on disk is not an error.
			// Under a caller's transaction the row may still come back on rollback, so that caller
			// removes the body after its commit.
			if (result && file != null && transaction == null)
			{
				var storedFile = GetStorageFilePath(file);
				if (System.IO.File.Exists(storedFile)) 
				{ 
					System.IO.File.Delete(storedFile); 
				}
				
			}
			return result;	
		}

		public override async Task<int> InsertAsync(FileModel payload, IDbTransaction transaction = null)
		{
			// Empty or null bodies are rejected before any row is written, so no record is created
			// without content.
			CheckNotEmpty(payload?.Data);
			// Created must be set before the path is computed, because the storage folder is
			// chosen by this date.
			payload.Created ??= DateTime.Now;
			// The Id comes from the insert and is the on-disk file name. The body can therefore
			// only be written after the row exists.
			payload.Id = await base.InsertAsync(payload, transaction);
			string? storageFilename = GetStorageFilePath(payload);
			Directory.CreateDirectory(Path.GetDirectoryName(storageFilename)!);
			await System.IO.File.WriteAllBytesAsync(storageFilename, payload.Data);
			return payload.Id;
		}

		public async Task<FileModel> GetWithBodyAsync(int id, IDbTransaction? transaction = null)
		{
            // A missing record returns null without touching the disk. A record whose file is
            // missing throws instead.
            var file = await GetAsync(id, transaction);
			if (file != null)
			{
				var storedFile = GetStorageFilePath(file);
				if (!System.IO.File.Exists(storedFile))
				{
					throw new FileNotFoundException($"Файл {storedFile} не найден или недоступен");
				}

				file.Data = await System.IO.File.ReadAllBytesAsync(storedFile);
            }
			return file!;
        }

		public async Task<List<FileModel>> GetListWithBodyAsync(
            string? conditions = null, 
            object? parameters = null, 
            IDbTransaction? transaction = null)
		{
			var list = await GetListAsync(conditions, parameters, transaction);
			// One missing file fails the whole list. No partial list is returned.
			if (list is not null && list.Any())
			{
				foreach (var file in list)
				{
					var storedFile = GetStorageFilePath(file);
					if (!System.IO.File.Exists(storedFile))
					{
						throw new FileNotFoundException($"Файл {storedFile} не найден или недоступен");
					}

					file.Data = await System.IO.File.ReadAllBytesAsync(storedFile);
				}
			}

			return list;
		}

		/// <summary>
		/// Изменить тип файла
		/// </summary>
		/// <param name="id">Id файла в БД</param>
		/// <param name="type">Новый тип для файла</param>
		public async Task<bool> ChangeFileTypeAsync(int id, FileType type)
		{
			var file = await GetAsync(id);
			if (file == null) 
			{ 
				throw new Exception($"Файла #{id} не существует в БД"); 
			}
			
			// The new type must fit the content already stored, judged by its MIME type.
			CheckTypeMatchesContent(type, file.MimeType);

			using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
			var affectedRows = await db.ExecuteAsync(
				@"update files set Type = @type where Id = @id",
				new { id, type });

			return affectedRows > 0;
		}

		/// <summary>
		/// Загрузить новое содержимое файла по Id записи —
		/// запись остаётся прежней, её старый файл заменяется
		/// </summary>
		/// <param name="id">Id записи в БД</param>
		/// <param name="sourceFilename">Полный путь к исходному файлу</param>
		public async Task<FileModel> ReplaceAsync(int id, string sourceFilename)
		{
			// The source is read and checked for emptiness before the record is looked up. An
			// empty file fails even for an unknown Id.
			byte[] data = await System.IO.File.ReadAllBytesAsync(sourceFilename);
			CheckNotEmpty(data);

			var record = await GetAsync(id) 
				?? throw new Exception($"Файла #{id} не существует в БД");
			// The MIME type is taken from the source file name's extension, not from its bytes.
			string mimeType = MimeUtility.GetMimeMapping(sourceFilename);
			CheckTypeMatchesContent(record.Type, mimeType);

			string storageFilename = GetStorageFilePath(record);
			Directory.CreateDirectory(Path.GetDirectoryName(storageFilename)!);

			// новое тело кладётся рядом со старым под временным именем и заменяет его
			// только вместе с обновлением записи в транзакции
			var tempFilename = $"{storageFilename}.{Guid.NewGuid():N}.tmp";
			// The temporary file sits in the same folder as the target, so the later move replaces
			// it within one directory.
			await System.IO.File.WriteAllBytesAsync(tempFilename, data);
			try
			{
				using var db = new SqlConnection(Program.LocalSettings.ConnectionString);
				await db.OpenAsync();
				await using var trn = await db.BeginTransactionAsync();

				var filename = Path.GetFileName(sourceFilename);
				var affectedRows = await db.ExecuteAsync(
					@"update files set Filename = @filename, MimeType = @mimeType where Id = @id",
					new { id, filename, mimeType },
					transaction: trn);
				// Exactly one row must change. Any other count aborts before the stored body is
				// touched.
				if (affectedRows != 1)
				{
					throw new Exception($"Файла #{id} не существует в БД");
				}

				// The body is swapped in before the commit. If the update throws, the old body
				// stays in place.
				System.IO.File.Move(tempFilename, storageFilename, overwrite: true);
				await trn.CommitAsync();

				record.Filename = filename;
				record.MimeType = mimeType;
				record.Data = data;
				return record;
			}
			finally
			{
				// After a successful move the temp name no longer exists. Otherwise the leftover
				// copy is removed here on any exception.
				if (System.IO.File.Exists(tempFilename))
				{
					System.IO.File.Delete(tempFilename);
				}
			}
		}

		private static void CheckNotEmpty(byte[]? data)
		{
			if (data is null || data.Length == 0)
			{
				throw new Exception("Нулевые файлы нельзя подгружать");
			}
		}

		/// <summary>
		/// Проверка обязательного соответствия типа файла его содержимому
		/// </summary>
		private static void CheckTypeMatchesContent(FileType type, string mimeType)
		{
			// Each file type is bound to exactly one MIME type. Types not listed here accept any
			// content.
			if (type is FileType.SignedDocumentPackage && mimeType != "application/zip")
			{
				throw new Exception("Подписанное дело должно храниться как архив ZIP");
			}
			if (type is FileType.PreparedDocumentPackage &&
			    mimeType != "application/vnd.openxmlformats-officedocument.wordprocessingml.document")
			{
				throw new Exception("Подготовленное дело должно храниться как Word (docx)");
			}
			if (type is FileType.TestProtocol or FileType.ExpertiseProtocol or FileType.ExpertiseConclusion &&
			    mimeType != "application/pdf")
			{
				throw new Exception("Протокол испытания/экспертизы должен храниться как Pdf");
			}
			if (type is FileType.TransportPassportScan or FileType.VehicleApplicationPackage &&
			    mimeType != "application/pdf")
			{
				throw new Exception($"Файл «{type.GetDisplayName()}» должен храниться как Pdf");
			}
			// откреплённая подпись хранится только в формате подписи (.sig)
			if ((type is FileType.SignedDocumentSignature or FileType.SignedDocumentSupplementSignature) &&
			    mimeType != SignedDocumentSignatureMime)
			{
				throw new Exception($"«{type.GetDisplayName()}» — откреплённая подпись (.sig), " +
				                    $"её кладёт станция подписи");
			}
		}

		/// <summary>
		/// Вычисляет внутреннее имя файла (в хранилище на диске)
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public static string? GetStorageFilePath(FileModel file)
        {
		    // Created is required because it picks the folder. A null file throws the same
		    // ArgumentNullException.
		    if (file?.Created == null)
		    {
		        throw new ArgumentNullException(nameof(file));
		    }
		    
		    // With format "D" there is no zero padding. Month 3, day 5 and Id 42 give
		    // PathToFiles\<year>\3\5\42.file.
		    var year = file.Created.Value.Year.ToString("D");
		    var month = file.Created.Value.Month.ToString("D");
		    var day = file.Created.Value.Day.ToString("D");

            return Path.Combine([
	            Program.LocalSettings.PathToFiles, year, month, day, $"{file.Id}.file" ]);
		}

		public async Task<string?> GetStorageFilePathAsync(int id, IDbTransaction? transaction = null)
		{
			return GetStorageFilePath(await GetAsync(id, transaction));
		}
	}
}
