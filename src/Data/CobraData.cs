/*
 * Keeps a local SQLite store for collection work: route sheets, portfolio accounts, users, actions
 * taken, phone numbers, verifications with their images, locations, indicators and instalments.
 * One async connection is opened and given all its tables in the constructor, and every method
 * shares it. Most save methods first look up the key and then choose between update and insert.
 * Most write methods catch failures and return 0 or null instead of throwing. Records gathered on
 * the device carry an "N"/"S" text flag: list methods return the "N" rows to send, and matching
 * methods later flip single rows to "S".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SQLite;
using Xamarin.Forms.Internals;
using VelroTia.Models;

namespace VelroTia.Data
{
    /// <summary>
    /// Preserve with AllMembers asks the Xamarin linker to keep every member, so methods reached
    /// only at run time are not stripped from release builds.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CobraData
    {
        /// <summary>
        /// The single connection every method goes through; readonly, so it cannot be swapped after
        /// the tables have been created on it.
        /// </summary>
        readonly SQLiteAsyncConnection database; 

        /// <summary>
        /// Opens or creates the database file at dbPath and makes sure all sixteen tables exist
        /// before any other method can run.
        /// </summary>
        public CobraData(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Each Wait blocks until CreateTableAsync has created the table or added columns its
            // model gained, so the constructor returns only with a ready schema. EliminaBase
            // recreates this same list, so a new model type belongs in both places.
            database.CreateTableAsync<UsersModel>().Wait();
            database.CreateTableAsync<HojaModel>().Wait();
            database.CreateTableAsync<CarteraModel>().Wait();
            database.CreateTableAsync<TiposGestionesModel>().Wait();
            database.CreateTableAsync<TiposUbicacionesModel>().Wait();
            database.CreateTableAsync<UltimasGestionesModel>().Wait();
            database.CreateTableAsync<VerificacionesModel>().Wait();
            database.CreateTableAsync<GestionesModel>().Wait();
            database.CreateTableAsync<ImagenesVerificacionModel>().Wait();
            database.CreateTableAsync<HistoriaPersonaModel>().Wait();
            database.CreateTableAsync<UbicacionesModel>().Wait();
            database.CreateTableAsync<IndicadoresModel>().Wait();
            database.CreateTableAsync<TelefonosModel>().Wait();
            database.CreateTableAsync<RealizadasModel>().Wait();
            database.CreateTableAsync<CuotasModel>().Wait();
            database.CreateTableAsync<TelefonosGestorModel>().Wait();
        }

        /// <summary>
        /// Every route sheet, sorted by TIPO.
        /// </summary>
        public async Task<List<HojaModel>> ObtenerHojasRuta() =>
            await database.Table<HojaModel>().OrderBy(x => x.TIPO).ToListAsync();

        /// <summary>
        /// Case-insensitive search: both the column and the term are upper-cased before the
        /// substring test, so "ana" matches a CLIENTE of "Mariana". A row matches on either the
        /// client name or the current address, and results are sorted by client.
        /// </summary>
        public async Task<List<HojaModel>> ObtenerHojaNombre(string _param) =>
            await database.Table<HojaModel>().Where(i => i.CLIENTE.ToUpper().Contains(_param.ToUpper()) || i.DIRECCION_ACTUAL.ToUpper().Contains(_param.ToUpper())).OrderBy(x => x.CLIENTE).ToListAsync();

        /// <summary>
        /// FirstAsync throws when no row has this FACTURA rather than returning null, and the save
        /// and update methods below rely on that to detect a missing sheet.
        /// </summary>
        public Task<HojaModel> ObtenerHR(string _factura) =>
            database.Table<HojaModel>().Where(i => i.FACTURA == _factura).FirstAsync();

        /// <summary>
        /// Upsert keyed by FACTURA; returns the row count SQLite reports for the write.
        /// </summary>
        public async Task<int> GrabaHR(HojaModel hojaRuta)
        {
            HojaModel hojaExistente = new HojaModel();

            try
            {
                // When no sheet has this invoice the lookup throws and the catch inserts, so the
                // catch is the normal path for new sheets; the else branch is reached only when
                // the found row's FACTURA is null.
                hojaExistente = await ObtenerHR(hojaRuta.FACTURA);

                if (hojaExistente.FACTURA != null)
                {
                    // UpdateAsync matches the stored row by the model's primary key, not by the
                    // FACTURA lookup above.
                    return await database.UpdateAsync(hojaRuta);
                }
                else
                {
                    return await database.InsertAsync(hojaRuta);
                }
            }
            catch (Exception e)
            {
                return await database.InsertAsync(hojaRuta);
            }
        }

        /// <summary>
        /// Marks a route sheet as handled by setting GESTIONADO to "S". An unknown invoice makes
        /// the lookup throw, and the method returns 0.
        /// </summary>
        public async Task<int> GestionaHR(string _factura)
        {
            try
            {
                HojaModel hr = await ObtenerHR(_factura);
                hr.GESTIONADO = "S";
                return await database.UpdateAsync(hr);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Whole portfolio, sorted by client name.
        /// </summary>
        public async Task<List<CarteraModel>> ObtenerCarteraCompleta() =>
            await database.Table<CarteraModel>().OrderBy(x => x.CLIENTE).ToListAsync();

        /// <summary>
        /// Same flow as GestionaHR on the portfolio table: the update count on success, 0 when the
        /// invoice is not found or the update throws.
        /// </summary>
        public async Task<int> GestionaCartera(string _factura)
        {
            try
            {
                CarteraModel cart = await ObtenerCartera(_factura);
                cart.GESTIONADO = "S";
                return await database.UpdateAsync(cart);
            }
            catch(Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same upper-cased substring search as ObtenerHojaNombre, over portfolio rows.
        /// </summary>
        public async Task<List<CarteraModel>> ObtenerCarteraNombre(string _param) =>
            await database.Table<CarteraModel>().Where(i => i.CLIENTE.ToUpper().Contains(_param.ToUpper()) || i.DIRECCION_ACTUAL.ToUpper().Contains(_param.ToUpper())).OrderBy(x => x.CLIENTE).ToListAsync();

        /// <summary>
        /// Throws when the invoice is not present, as ObtenerHR does.
        /// </summary>
        public Task<CarteraModel> ObtenerCartera(string _factura) =>
            database.Table<CarteraModel>().Where(i => i.FACTURA == _factura).FirstAsync();

        /// <summary>
        /// Upsert keyed by FACTURA, following GrabaHR: a missing invoice throws in the lookup and
        /// the catch inserts the row.
        /// </summary>
        public async Task<int> GrabaCartera(CarteraModel carteraModel)
        {
            CarteraModel carteraExistente = new CarteraModel();

            try
            {
                carteraExistente = await ObtenerCartera(carteraModel.FACTURA);

                if (carteraExistente.FACTURA != null)
                {
                    return await database.UpdateAsync(carteraModel);
                }
                else
                {
                    return await database.InsertAsync(carteraModel);
                }
            }
            catch(Exception e)
            {
                return await database.InsertAsync(carteraModel);
            }
        }

        /// <summary>
        /// Plain insert, so several last-action rows may share one FACTURA, and
        /// ObtenerUltimasGestiones returns them all; 0 if the insert throws.
        /// </summary>
        public async Task<int> GrabaUltGestion(UltimasGestionesModel ultimasGestionesModel)
        {
            try
            {
                return await database.InsertAsync(ultimasGestionesModel);
            }
            catch(Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns an empty list, not an exception, when the invoice has no rows.
        /// </summary>
        public async Task<List<UltimasGestionesModel>> ObtenerUltimasGestiones(string _factura) =>
            await database.Table<UltimasGestionesModel>().Where(i => i.FACTURA == _factura).ToListAsync();

        /// <summary>
        /// Throws when no action type has this code.
        /// </summary>
        public Task<TiposGestionesModel> ObtenerTipoGestion(string _cod_gestion) =>
            database.Table<TiposGestionesModel>().Where(i => i.CODIGO == _cod_gestion).FirstAsync();

        /// <summary>
        /// Upsert keyed by the text CODIGO. A code not yet stored makes the lookup throw, and the
        /// catch inserts it.
        /// </summary>
        public async Task<int> GrabaTipoGestion(TiposGestionesModel tiposGestionesModel)
        {
            TiposGestionesModel tipoExistente = new TiposGestionesModel();

            try
            {
                tipoExistente = await ObtenerTipoGestion(tiposGestionesModel.CODIGO);

                if (tipoExistente.CODIGO != null)
                {
                    return await database.UpdateAsync(tiposGestionesModel);
                }
                else
                {
                    return await database.InsertAsync(tiposGestionesModel);
                }
            }
            catch (Exception e)
            {
                return await database.InsertAsync(tiposGestionesModel);
            }
        }

        public async Task<List<TiposGestionesModel>> ObtenerTiposGestiones() =>
            await database.Table<TiposGestionesModel>().ToListAsync();

        /// <summary>
        /// Only the search term is upper-cased; NOMBRE is compared as stored, so for "llamada" the
        /// query looks for "LLAMADA" inside each name.
        /// </summary>
        public async Task<List<TiposGestionesModel>> BuscarTiposGestiones(string NomGestion) =>
            await database.Table<TiposGestionesModel>().Where(x => x.NOMBRE.Contains(NomGestion.ToUpper())).ToListAsync();

        /// <summary>
        /// Lookup by numeric code; throws when the code is absent.
        /// </summary>
        public Task<TiposUbicacionesModel> ObtenerTipoUbicacion(int _cod_ubicacion) =>
            database.Table<TiposUbicacionesModel>().Where(i => i.CODIGO == _cod_ubicacion).FirstAsync();

        /// <summary>
        /// Upsert keyed by an int CODIGO. The existence test compares with 0 because an int cannot
        /// be null. An absent code still reaches the insert through the catch.
        /// </summary>
        public async Task<int> GrabaTipoUbicacion(TiposUbicacionesModel tiposUbicacionesModel)
        {
            TiposUbicacionesModel tipoExistente = new TiposUbicacionesModel();

            try
            {
                tipoExistente = await ObtenerTipoUbicacion(tiposUbicacionesModel.CODIGO);

                if (tipoExistente.CODIGO != 0)
                {
                    return await database.UpdateAsync(tiposUbicacionesModel);
                }
                else
                {
                    return await database.InsertAsync(tiposUbicacionesModel);
                }
            }
            catch (Exception e)
            {
                return await database.InsertAsync(tiposUbicacionesModel);
            }
        }

        public async Task<List<TiposUbicacionesModel>> ObtenerTiposUbicaciones() =>
            await database.Table<TiposUbicacionesModel>().ToListAsync();

        /// <summary>
        /// Matches a user whose USUARIO_ORACLE equals the first argument and whose COD_VENDEDOR
        /// equals the second. No match throws rather than returning null, so a caller must catch it
        /// to treat it as a failed login.
        /// </summary>
        public Task<UsersModel> Login(string _usuario, string _pass) =>
            database.Table<UsersModel>().Where(i => i.USUARIO_ORACLE == _usuario && i.COD_VENDEDOR == _pass).FirstAsync();

        /// <summary>
        /// Throws when the user name is not stored.
        /// </summary>
        public Task<UsersModel> ObtenerUsuario(string _usuario) =>
            database.Table<UsersModel>().Where(i => i.USUARIO_ORACLE == _usuario).FirstAsync();

        /// <summary>
        /// Upsert keyed by USUARIO_ORACLE, with the same flow as GrabaHR: the lookup throws for a
        /// new user and the catch inserts.
        /// </summary>
        public async Task<int> GrabaUsuario(UsersModel usuariosModel)
        {
            UsersModel usuarioExistente = new UsersModel();

            try
            {
                usuarioExistente = await ObtenerUsuario(usuariosModel.USUARIO_ORACLE);

                if (usuarioExistente.USUARIO_ORACLE != null)
                {
                    return await database.UpdateAsync(usuariosModel);
                }
                else
                {
                    return await database.InsertAsync(usuariosModel);
                }
            }
            catch(Exception e)
            {
                return await database.InsertAsync(usuariosModel);
            }
        }

        public async Task<List<UsersModel>> ObtenerUsuarios() =>
            await database.Table<UsersModel>().OrderBy(x => x.USUARIO_ORACLE).ToListAsync();

        /// <summary>
        /// Only users whose TIPO is exactly "CV", sorted by user name.
        /// </summary>
        public async Task<List<UsersModel>> ObtenerCobradores() =>
            await database.Table<UsersModel>().Where(i => i.TIPO == "CV").OrderBy(x => x.USUARIO_ORACLE).ToListAsync();

        /// <summary>
        /// Gives the new action the next sequence number and inserts it. Returns the insert count,
        /// or 0 if the insert throws.
        /// </summary>
        public async Task<int> GrabaGestion(GestionesModel gestionesModel)
        {

            int _sequenceCounter = 0;

            // Reads the row with the highest SECUENCIA. FirstOrDefaultAsync returns null on an
            // empty table instead of throwing. This read sits outside the try, so a failure here
            // reaches the caller.
            GestionesModel lastPoint = await database.Table<GestionesModel>().OrderByDescending(x => x.SECUENCIA).FirstOrDefaultAsync();
            try
            {
                // With an empty table, the first action gets 1.
                if (lastPoint == null)
                    _sequenceCounter = 1;
                else
                {
                    // Example: if the highest stored SECUENCIA is 41, the new action gets 42. Gaps
                    // left by deleted rows are not refilled.
                    _sequenceCounter = lastPoint.SECUENCIA + 1;
                }
                // Any SECUENCIA the caller set on the model is overwritten here.
                gestionesModel.SECUENCIA = _sequenceCounter;
                return await database.InsertAsync(gestionesModel);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Marks one unsynced action, found by voucher code, as sent.
        /// </summary>
        public async Task<int> GestionSincronizada(string _codComprobante)
        {
            int res = 0;
            GestionesModel gestionExistente = new GestionesModel();
            try
            {
                // Only rows still flagged "N" are found. Calling this twice for the same voucher
                // returns 0 the second time, because the lookup throws and the catch handles it.
                gestionExistente = await ObtenerGestionComprobanteNoAct(_codComprobante);
                // A found row whose CODIGO_PERSONA is null is left unchanged, and the method
                // returns 0.
                if (gestionExistente.CODIGO_PERSONA != null)
                {
                    gestionExistente.Sincronizado = "S";
                    res = await database.UpdateAsync(gestionExistente);
                }
                return res;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Throws when no action has this sequence number.
        /// </summary>
        public Task<GestionesModel> ObtenerGestion(int _secuencia) =>
            database.Table<GestionesModel>().Where(i => i.SECUENCIA == _secuencia).FirstAsync();

        /// <summary>
        /// Matches rows in either sync state and throws when the voucher is absent. When several
        /// actions share a voucher code, only one is returned.
        /// </summary>
        public Task<GestionesModel> ObtenerGestionComprobante(string _codComprobante) =>
            database.Table<GestionesModel>().Where(i => i.CODIGO_COMPROBANTE == _codComprobante).FirstAsync();

        public Task<GestionesModel> ObtenerGestionComprobanteNoAct(string _codComprobante) =>
            database.Table<GestionesModel>().Where(i => i.CODIGO_COMPROBANTE == _codComprobante && i.Sincronizado == "N").FirstAsync();

        /// <summary>
        /// These "N" rows are the ones GestionSincronizada later flips to "S".
        /// </summary>
        public async Task<List<GestionesModel>> GestionesSinSincronizar() =>
            await database.Table<GestionesModel>().Where(x => x.Sincronizado == "N").ToListAsync();

        public async Task<List<GestionesModel>> GestionesSincronizadas() =>
            await database.Table<GestionesModel>().Where(x => x.Sincronizado == "S").ToListAsync();

        /// <summary>
        /// Returns every action row; callers take the count from the list.
        /// </summary>
        public async Task<List<GestionesModel>> CuentaGestionesRealizadas() =>
            await database.Table<GestionesModel>().ToListAsync();

        /// <summary>
        /// Plain insert with no existence check; 0 when it throws.
        /// </summary>
        public async Task<int> GrabaTelefono(TelefonosModel telefonosModel)
        {
            int res = 0;
            try
            {
                res = await database.InsertAsync(telefonosModel);
            }
            catch(Exception e)
            {
                res = 0;
            }
            return res;
        }

        /// <summary>
        /// The try covers only building the query. A missing number does not throw here but when
        /// the returned task is awaited, so callers see an exception rather than the null from the
        /// catch.
        /// </summary>
        public Task<TelefonosModel> ObtenerTelefono(string _fono)
        {
            try
            {
                return database.Table<TelefonosModel>().Where(i => i.NUMERO_TELEFONO == _fono).FirstAsync();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Flags one phone number as sent. An unknown number makes the awaited lookup throw, and
        /// the method returns 0.
        /// </summary>
        public async Task<int> TelefonoSincronizado(string _fono)
        {
            int res = 0;
            TelefonosModel telefonoCargado = new TelefonosModel();
            try
            {
                telefonoCargado = await ObtenerTelefono(_fono);
                // A found row with a null COD_CLIENTE is left as it is, and the method returns 0.
                if (telefonoCargado.COD_CLIENTE != null)
                {
                    telefonoCargado.SINCRONIZADA = "S";
                    res = await database.UpdateAsync(telefonoCargado);
                }
                return res;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        public async Task<List<TelefonosModel>> TelefonosSinSincronizar() =>
            await database.Table<TelefonosModel>().Where(x => x.SINCRONIZADA == "N").ToListAsync();

        /// <summary>
        /// Lookup by COD_CLIENTEH. Throws when absent and returns only one row when several share
        /// the code.
        /// </summary>
        public Task<VerificacionesModel> ObtenerVerifPersona(string _codpersona) =>
            database.Table<VerificacionesModel>().Where(i => i.COD_CLIENTEH == _codpersona).FirstAsync();

        /// <summary>
        /// Only unsent verifications, ordered by voucher code.
        /// </summary>
        public async Task<List<VerificacionesModel>> ObtenerVerificaciones() =>
            await database.Table<VerificacionesModel>().Where(x => x.SINCRONIZADO == "N").OrderBy(x => x.COD_COMPROBANTE).ToListAsync();

        /// <summary>
        /// Name search over verifications in both sync states, unlike ObtenerVerificaciones.
        /// </summary>
        public async Task<List<VerificacionesModel>> ObtenerVerificacionesNombre(string _param) =>
            await database.Table<VerificacionesModel>().Where(i => i.NOMBRE.ToUpper().Contains(_param.ToUpper())).OrderBy(x => x.COD_COMPROBANTE).ToListAsync();

        /// <summary>
        /// As in ObtenerTelefono, a missing CODIGOUNI surfaces when the task is awaited, not as the
        /// null from the catch.
        /// </summary>
        public Task<VerificacionesModel> ObtenerVer(string _codUnique)
        {
            try
            {
                return database.Table<VerificacionesModel>().Where(i => i.CODIGOUNI == _codUnique).FirstAsync();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Counts rows with this CODIGOUNI. GrabaVerificacion uses the count to choose update or
        /// insert without relying on an exception.
        /// </summary>
        public Task<int> ObtenerConteoVerificacion(string _codUnique) =>
            database.Table<VerificacionesModel>().Where(i => i.CODIGOUNI == _codUnique).CountAsync();

        /// <summary>
        /// Sets SINCRONIZADO to "S" on the first verification found for this person code. Returns
        /// the update count, or 0 when none is found.
        /// </summary>
        public async Task<int> ActualizaVerificacion(string _codpersona)
        {
            VerificacionesModel verifExistente = new VerificacionesModel();
            try
            {
                int res = 0;
                verifExistente = await ObtenerVerifPersona(_codpersona);
                if (verifExistente.COD_CLIENTEH != null)
                {
                    verifExistente.SINCRONIZADO = "S";
                    res = await database.UpdateAsync(verifExistente);
                }
                return res;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Upsert keyed by CODIGOUNI: a count above 0 updates and a count of 0 inserts. Unlike
        /// GrabaHR, a failure in either write returns 0 instead of retrying as an insert.
        /// </summary>
        public async Task<int> GrabaVerificacion(VerificacionesModel verificacionesModel)
        {

            try
            {
                if (await ObtenerConteoVerificacion(verificacionesModel.CODIGOUNI) > 0)
                {
                    return await database.UpdateAsync(verificacionesModel);
                }
                else
                {
                    return await database.InsertAsync(verificacionesModel);
                }
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Any "File:" text is removed from the argument and the result is trimmed before it is
        /// matched against ubicacionImagen, so "File: /img/a.jpg" becomes "/img/a.jpg". A null
        /// argument throws before any query runs.
        /// </summary>
        public Task<ImagenesVerificacionModel> ObtenerImagenUbicacion(string _ubicacion)
        {
            _ubicacion = _ubicacion.Replace("File:", "").Trim();
            return database.Table<ImagenesVerificacionModel>().Where(i => i.ubicacionImagen == _ubicacion).FirstAsync();
        }

        /// <summary>
        /// Every image for a person, in any sync state; an empty list when there are none.
        /// </summary>
        public Task<List<ImagenesVerificacionModel>> ObtenerImagenes(string _codpersona) =>
            database.Table<ImagenesVerificacionModel>().Where(i => i.cod_persona == _codpersona).ToListAsync();

        public async Task<List<ImagenesVerificacionModel>> ImagenesSinSincronizar() =>
            await database.Table<ImagenesVerificacionModel>().Where(x => x.sincronizado == "N").ToListAsync();

        public async Task<List<ImagenesVerificacionModel>> ImagenesSincronizadas() =>
            await database.Table<ImagenesVerificacionModel>().Where(x => x.sincronizado == "S").ToListAsync();

        /// <summary>
        /// Plain insert of one image record; 0 on failure.
        /// </summary>
        public async Task<int> GrabaImagenVerif(ImagenesVerificacionModel imagenesVerificacion)
        {
            try
            {
                return await database.InsertAsync(imagenesVerificacion);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes the image record for a path, found with ObtenerImagenUbicacion.
        /// </summary>
        public async Task<int> BorraImagen(string path)
        {
            ImagenesVerificacionModel imagenVerificacion = new ImagenesVerificacionModel();
            // The lookup is outside the try, so an unknown path throws to the caller. Only a
            // failure of the delete itself becomes 0.
            imagenVerificacion = await ObtenerImagenUbicacion(path);
            try
            {
                return await database.DeleteAsync(imagenVerificacion);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Throws when the person has no stored verification.
        /// </summary>
        public Task<HistoriaPersonaModel> ObtenerVerificacionRealizada(string _codPersona) =>
            database.Table<HistoriaPersonaModel>().Where(i => i.COD_PERSONA == _codPersona).FirstAsync();

        public Task<List<HistoriaPersonaModel>> ObtenerTodasVerificaciones() =>
            database.Table<HistoriaPersonaModel>().ToListAsync();

        /// <summary>
        /// Runs the same query as ObtenerVerificacionRealizada but awaits it inside the try, so a
        /// missing person returns null instead of throwing.
        /// </summary>
        public async Task<HistoriaPersonaModel> ObtieneVerificacionCedula(string _codPersona)
        {
            try
            {
                return await database.Table<HistoriaPersonaModel>().Where(x => x.COD_PERSONA == _codPersona).FirstAsync();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Drives the update-or-insert choice in GrabaVerificacionRealizada.
        /// </summary>
        public async Task<int> ObtieneConteoVerificacionCedula(string _codPersona) =>
            await database.Table<HistoriaPersonaModel>().Where(x => x.COD_PERSONA == _codPersona).CountAsync();

        public async Task<List<HistoriaPersonaModel>> VerifSinSincronizar() =>
            await database.Table<HistoriaPersonaModel>().Where(x => x.SINCRONIZADO == "N").ToListAsync();

        public async Task<List<HistoriaPersonaModel>> VerifSincronizadas() =>
            await database.Table<HistoriaPersonaModel>().Where(x => x.SINCRONIZADO == "S").ToListAsync();

        /// <summary>
        /// Upsert keyed by COD_PERSONA through the count; returns 0 when the write throws.
        /// </summary>
        public async Task<int> GrabaVerificacionRealizada(HistoriaPersonaModel verificacion)
        {
            try
            {
                if (await ObtieneConteoVerificacionCedula(verificacion.COD_PERSONA) > 0)
                {
                    return await database.UpdateAsync(verificacion);
                }
                else
                {
                    return await database.InsertAsync(verificacion);
                }
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Plain update, by primary key, of the fields the caller has already set; 0 on failure.
        /// </summary>
        public async Task<int> ActualizaVerificacionEnviada(HistoriaPersonaModel verificacion)
        {
            try
            {
                return await database.UpdateAsync(verificacion);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// As in BorraImagen, the lookup is outside the try, so a person without a stored
        /// verification makes this method throw to its caller.
        /// </summary>
        public async Task<int> BorraVerificacionRealizada(string _codPersona)
        {
            HistoriaPersonaModel verif = new HistoriaPersonaModel();
            verif = await ObtenerVerificacionRealizada(_codPersona);
            try
            {
                return await database.DeleteAsync(verif);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// As in ObtenerTelefono, the catch covers only building the query. A client with no
        /// location of this type surfaces as an exception when the task is awaited.
        /// </summary>
        public Task<UbicacionesModel> ObtenerUbicacion(string _cod_cliente, string _tipo)
        {
            try
            {
                return database.Table<UbicacionesModel>().Where(i => i.CLIENTE == _cod_cliente && i.TIPO == _tipo).FirstAsync();
            }
            catch(Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Plain insert with no existence check; 0 on failure.
        /// </summary>
        public async Task<int> GrabaUbicacion(UbicacionesModel ubicacionesModel)
        {
            try
            {
                return await database.InsertAsync(ubicacionesModel);
            }
            catch(Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns an empty list when the client has no locations and null only when the query
        /// itself throws.
        /// </summary>
        public async Task<List<UbicacionesModel>> ObtenerUbicaciones(string _cod_cliente)
        {
            try
            {
                return await database.Table<UbicacionesModel>().Where(x => x.CLIENTE == _cod_cliente).ToListAsync();
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Plain insert, so repeated loads add rows; VaciarTablaIndicadores empties the table
        /// first.
        /// </summary>
        public async Task<int> GrabaIndicadores(IndicadoresModel indicadoresModel)
        {
            try
            {
                return await database.InsertAsync(indicadoresModel);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Empties the indicators table by dropping and recreating it. Returns 1 when both steps
        /// succeed and 0 otherwise. If the drop succeeds and the create fails, the table stays
        /// missing until CreateTableAsync runs for it again, for example in the constructor.
        /// </summary>
        public async Task<int> VaciarTablaIndicadores()
        {
            try
            {
                await database.DropTableAsync<IndicadoresModel>();
                await database.CreateTableAsync<IndicadoresModel>();
                return 1;
            }
            catch(Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Only rows whose TIPO is exactly "Campo", sorted by user code; null when the query
        /// throws.
        /// </summary>
        public async Task<List<IndicadoresModel>> ObtenerIndicadoresCampo()
        {
            try
            {
                return await database.Table<IndicadoresModel>().Where(i => i.TIPO == "Campo").OrderBy(x => x.CODIGO_USUARIO_GESTION).ToListAsync();
            }
            catch(Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// All indicator rows sorted by user code. Returns null on failure and an empty list when
        /// there are none.
        /// </summary>
        public async Task<List<IndicadoresModel>> ObtenerIndicadoresTotales()
        {
            try
            {
                return await database.Table<IndicadoresModel>().OrderBy(x => x.CODIGO_USUARIO_GESTION).ToListAsync();
            }
            catch(Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Plain insert; 0 on failure.
        /// </summary>
        public async Task<int> GrabaRealizadas(RealizadasModel realizadas)
        {
            try
            {
                return await database.InsertAsync(realizadas);
            }
            catch(Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// All instalments of a voucher; an empty list when there are none.
        /// </summary>
        public Task<List<CuotasModel>> ObtenerCuotas(string _codComprobante) =>
            database.Table<CuotasModel>().Where(i => i.COD_COMPROBANTE == _codComprobante).ToListAsync();

        public Task<int> ObtenerCantidadCuotas(string _codComprobante) =>
            database.Table<CuotasModel>().Where(i => i.COD_COMPROBANTE == _codComprobante).CountAsync();

        /// <summary>
        /// Counts only rows whose DIF flag is true, while ObtenerCantidadCuotas counts them all.
        /// </summary>
        public Task<int> ObtenerCantidadCuotasDiferidas(string _codComprobante) =>
            database.Table<CuotasModel>().Where(i => i.COD_COMPROBANTE == _codComprobante && i.DIF == true).CountAsync();

        public Task<List<CuotasModel>> ObtenerCuotasDiferidas(string _codComprobante) =>
            database.Table<CuotasModel>().Where(i => i.COD_COMPROBANTE == _codComprobante && i.DIF == true).ToListAsync();

        /// <summary>
        /// Unsent instalments of one voucher only.
        /// </summary>
        public async Task<List<CuotasModel>> CuotasSinSincronizar(string _codComp) =>
            await database.Table<CuotasModel>().Where(x => x.SINCRONIZADO == "N" && x.COD_COMPROBANTE == _codComp).ToListAsync();

        public async Task<int> GrabaCuotas(CuotasModel _cuotasModel)
        {
            try
            {
                return await database.InsertAsync(_cuotasModel);
            }
            catch(Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// UpdateAllAsync updates each item by primary key and returns the total number of rows
        /// changed. By default it runs the updates in one transaction, so a failure rolls them all
        /// back and the method returns 0.
        /// </summary>
        public async Task<int> ActualizaCuotas(ObservableCollection<CuotasModel> _cuotasModel)
        {
            try
            {
                return await database.UpdateAllAsync(_cuotasModel);
            }
            catch(Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes each instalment of a voucher one by one and returns the running total.
        /// </summary>
        public async Task<int> EliminarCuotas(string _codcom)
        {
            List<CuotasModel> _cuotas = new List<CuotasModel>();
            int rowsAffected = 0;
            _cuotas = await ObtenerCuotas(_codcom);
            foreach(CuotasModel _cuota in _cuotas)
            {
                try
                {
                    // DeleteAsync removes the row by primary key and returns how many rows went,
                    // normally 1.
                    rowsAffected = rowsAffected + await database.DeleteAsync(_cuota);
                }
                catch(Exception e)
                {
                    // A failed delete resets the total to 0, but the loop goes on. With three
                    // instalments where the second delete fails, the result is 1, counting only
                    // the third.
                    rowsAffected = 0;
                }
            }

            return rowsAffected;
        }

        /// <summary>
        /// Plain insert; 0 on failure.
        /// </summary>
        public async Task<int> GrabaTelefonosGestor(TelefonosGestorModel telefonosGestor)
        {
            try
            {
                return await database.InsertAsync(telefonosGestor);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// All gestor phone rows stored for a client code; an empty list when there are none.
        /// </summary>
        public async Task<List<TelefonosGestorModel>> ObtenerTelefonosGestor(string codPersona) =>
            await database.Table<TelefonosGestorModel>().Where(x => x.COD_CLIENTE == codPersona).OrderBy(x => x.COD_CLIENTE).ToListAsync();

        /// <summary>
        /// Wipes all local data by dropping and recreating the same sixteen tables the constructor
        /// creates.
        /// </summary>
        public async Task EliminaBase()
        {
            try
            {
                // Each Wait blocks on its drop in turn and nothing is awaited, so all the work
                // finishes before the method returns its task, even though the method is marked
                // async.
                database.DropTableAsync<UsersModel>().Wait();
                database.DropTableAsync<HojaModel>().Wait();
                database.DropTableAsync<CarteraModel>().Wait();
                database.DropTableAsync<TiposGestionesModel>().Wait();
                database.DropTableAsync<TiposUbicacionesModel>().Wait();
                database.DropTableAsync<UltimasGestionesModel>().Wait();
                database.DropTableAsync<VerificacionesModel>().Wait();
                database.DropTableAsync<GestionesModel>().Wait();
                database.DropTableAsync<ImagenesVerificacionModel>().Wait();
                database.DropTableAsync<HistoriaPersonaModel>().Wait();
                database.DropTableAsync<UbicacionesModel>().Wait();
                database.DropTableAsync<IndicadoresModel>().Wait();
                database.DropTableAsync<TelefonosModel>().Wait();
                database.DropTableAsync<RealizadasModel>().Wait();
                database.DropTableAsync<CuotasModel>().Wait();
                database.DropTableAsync<TelefonosGestorModel>().Wait();

                // Recreation follows the constructor's order. A table left out here would stay
                // missing until the constructor runs again.
                database.CreateTableAsync<UsersModel>().Wait();
                database.CreateTableAsync<HojaModel>().Wait();
                database.CreateTableAsync<CarteraModel>().Wait();
                database.CreateTableAsync<TiposGestionesModel>().Wait();
                database.CreateTableAsync<TiposUbicacionesModel>().Wait();
                database.CreateTableAsync<UltimasGestionesModel>().Wait();
                database.CreateTableAsync<VerificacionesModel>().Wait();
                database.CreateTableAsync<GestionesModel>().Wait();
                database.CreateTableAsync<ImagenesVerificacionModel>().Wait();
                database.CreateTableAsync<HistoriaPersonaModel>().Wait();
                database.CreateTableAsync<UbicacionesModel>().Wait();
                database.CreateTableAsync<IndicadoresModel>().Wait();
                database.CreateTableAsync<TelefonosModel>().Wait();
                database.CreateTableAsync<RealizadasModel>().Wait();
                database.CreateTableAsync<CuotasModel>().Wait();
                database.CreateTableAsync<TelefonosGestorModel>().Wait();
            }
            catch (Exception ex)
            {
                // Wait wraps a failure in an AggregateException, which is written to the console
                // and swallowed. Tables after the failing step keep whatever state they had: they
                // may be dropped but not recreated, or not dropped at all.
                Console.WriteLine(ex.ToString());
            }
        }
    }
}
