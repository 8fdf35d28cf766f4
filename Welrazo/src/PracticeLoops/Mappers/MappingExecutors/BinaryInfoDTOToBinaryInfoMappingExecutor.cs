/*
 * Copies a file descriptor from the API client's DTO into the BinaryInfo model field for field:
 * file id, extension and size in bytes. A null source throws ArgumentException.
 */
using ApiClient.DTO.WelrazoLoops.Files;
using Welrazo.Mappers;
using Welrazo.PracticeLoops.Models;
using System;

namespace Welrazo.PracticeLoops.Mappers.MappingExecutors
{
    public class BinaryInfoDTOToBinaryInfoMappingExecutor: IMappingExecutor<BinaryInfoDTO, BinaryInfo>
    {
        public BinaryInfo Map(BinaryInfoDTO source)
        {
            if (source == null)
            {
                throw new ArgumentException(nameof(source));
            }

            return new BinaryInfo
            {
                FileId = source.FileId,
                Extension = source.Extension,
                SizeInBytes = source.SizeInBytes
            };
        }
    }
}
