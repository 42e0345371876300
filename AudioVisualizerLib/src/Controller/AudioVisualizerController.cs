using System.Net;
using System.Web.Http;
using Common.Internal;
using Contract.AudioVisualizerLib;
using System;
using AudioVisualizerLib.Hub;

namespace AudioVisualizerLib.Controller
{
    /// <summary>
    /// Handle GET, PUT, POST and DELETE requests for AV Framework commands from clients.
    /// </summary>
    public class AudioVisualizerController : ApiController
    {
        private readonly ITextLogger _logger;
        private readonly IAVManager _manager;
        private readonly IAudioVisualizerHubManager _hubManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioVisualizerController" /> class.
        /// </summary>
        /// <param name="logger">Debug logging.</param>
        /// <param name="manager">Provide AV Framework functions.</param>
        /// <param name="hubManager">AVHub Instance.</param>
        public AudioVisualizerController( ITextLogger logger, IAVManager manager, IAudioVisualizerHubManager hubManager )
        {
            _logger = logger;
            _manager = manager;
            _hubManager = hubManager;
        }

        #region Public Methods

        /// <summary>
        /// Http GET request to get AVFramework to send the clients all the AV configuration and effects.
        /// </summary>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        ///
        [ActionName( "get" )]
        public IHttpActionResult Get()
        {
            _logger.Info( "Received get command from client." );
            bool isSuccess = false;
            AudioVisualizer av = null;

            // A NullReferenceException here, whether thrown below for a missing manager or raised
            // inside the call, becomes a 500 with its message in the body; any other exception
            // becomes a bare 500 with no body.
            try
            {
                if ( _manager != null )
                {
                    av = _manager.GetAudioVisualizer();

                    // A null visualizer is only logged; the action still returns 200 with a null
                    // body, so clients must treat an empty result as a failure.
                    if ( av == null )
                    {
                        _logger.Error( "AudioVisualizer instance is null" );
                        isSuccess = false;
                    }
                    else
                    {
                        isSuccess = true;
                    }
                }
                else
                {
                    throw new NullReferenceException( "Get: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }

            // The success flag only feeds this log line and never changes the status code.
            _logger.Info( string.Format( "Finished executing get command from client. {0}", ( isSuccess ? "Success" : "Failed" ) ) );
            return Ok( av );
        }

        /// <summary>
        /// Http PUT request to update the AVFramework AVStatus.
        /// </summary>
        /// 
        /// <param name="status">Update AVStatus.</param>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "putavstatus" )]
        public IHttpActionResult PutAVStatus( [FromBody] AVStatus status )
        {
            _logger.Info( "PutAVStatus: Received putavstatus command from client." );
            bool success = false;

            // The controller checks only that the manager exists; a null body reaches SetAVStatus,
            // which returns false, so the client gets 200 with false rather than an error.
            try
            {
                if ( _manager != null )
                {
                    // State 0 stops the visualizer process and states 1 or 2 start it before the
                    // value is stored, so this request can block while the process is killed.
                    success = _manager.SetAVStatus( status );
                }
                else
                {
                    throw new NullReferenceException( "PutAVStatus: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }

            return Ok( success );
        }

        /// <summary>
        /// Http PUT request to update the AVFramework AVPlaybackDevice.
        /// </summary>
        /// 
        /// <param name="device">Update AVPlaybackDevice.</param>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "putavplaybackdevice" )]
        public IHttpActionResult PutAVPlaybackDevice( [FromBody] AVPlaybackDevice device )
        {
            _logger.Info( "PutAVPlaybackDevice: Received putavplaybackdevice command from client." );
            bool success = false;

            // A 200 response carries the manager's boolean, so false means the device was rejected
            // or not stored, not that the request failed.
            try
            {
                if ( _manager != null )
                {
                    // The device name is stored as sent; GetAudioVisualizer later resets the
                    // active device to "defaultdevice" whenever the name is not in the current
                    // active endpoint list.
                    success = _manager.SetAVPlaybackDevice( device );
                }
                else
                {
                    throw new NullReferenceException( "PutAVPlaybackDevice: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }

            return Ok( success );
        }
        /// <summary>
        /// Http PUT request to update the AVFramework AVPreview.
        /// </summary>
        /// 
        /// <param name="preview">Update AVPreviewProperties.</param>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "putavpreview" )]
        public IHttpActionResult PutAVPreview( [FromBody] AVPreview preview )
        {
            _logger.Info( "PutAVPreview: Received putavpreview command from client." );
            bool success = false;
            try
            {
                if ( _manager != null )
                {
                    // A null preview makes the manager return false, which is sent back as 200
                    // with false.
                    success = _manager.SetAVPreview( preview );
                }
                else
                {
                    throw new NullReferenceException( "PutAVPreview: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }

            return Ok( success );
        }

        /// <summary>
        /// Http PUT request to update the AVFramework AVVisualization.
        /// </summary>
        /// 
        /// <param name="vs">Update AVVisualization.</param>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "putavvisualization" )]
        public IHttpActionResult PutAVVisualization( [FromBody] AVVisualization vs )
        {
            _logger.Info( "PutAVVisualization: Received putavvisualization command from client." );
            bool success = false;
            try
            {
                if ( _manager != null )
                {
                    // A null visualization makes the manager return false; the names listed in
                    // Effects are rebuilt on every read, so they are not a client-side setting.
                    success = _manager.SetAVVisualization( vs );
                }
                else
                {
                    throw new NullReferenceException( "PutAVVisualization: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }

            return Ok( success );
        }

        /// <summary>
        /// Http PUT request to update the AVFramework AVBackground.
        /// </summary>
        /// 
        /// <param name="bg">Update AVBackground.</param>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "putavbackground" )]
        public IHttpActionResult PutAVBackground( [FromBody] AVBackground bg )
        {
            _logger.Info( "PutAVBackground: Received putavbackground command from client." );
            bool success = false;

            try
            {
                if ( _manager != null )
                {
                    // A null background makes the manager return false; the Backgrounds list is
                    // rebuilt on every read, like Effects.
                    success = _manager.SetAVBackground( bg );
                }
                else
                {
                    throw new NullReferenceException( "PutAVBackground: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }

            return Ok( success );
        }

        /// <summary>
        /// Http PUT request to update the AVFramework AVProperties.
        /// </summary>
        /// 
        /// <param name="props">Update AVProperties.</param>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "putavproperties" )]
        public IHttpActionResult PutAVProperties( [FromBody] AVProperties props )
        {
            _logger.Info( "PutAVProperties: Received putavproperties command from client." );
            bool success = false;

            try
            {
                if ( _manager != null )
                {
                    // A null properties object makes the manager return false, which is sent back
                    // as 200 with false.
                    success = _manager.SetAVProperties( props );
                }
                else
                {
                    throw new NullReferenceException( "PutAVProperties: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }
            return Ok( success );
        }

        /// <summary>
        /// Http DELETE request to remove AVFramework configs.
        /// </summary>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "deleteall" )]
        [HttpDelete]
        public IHttpActionResult DeleteAll()
        {
            _logger.Info( "DeleteAll: Received deleteall command from client." );
            bool success = false;

            try
            {
                if ( _manager != null )
                {
                    // The outer check already rules out a null manager, so the ?? false fallback
                    // is not reached from this branch.
                    success = _manager?.DeleteAll() ?? false;
                }
                else
                {
                    throw new NullReferenceException( "DeleteAll: _manager instance is null." );
                }
            }
            catch ( NullReferenceException ex )
            {
                _logger.Error( ex.Message );
                return Content( HttpStatusCode.InternalServerError, ex.Message );
            }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return InternalServerError();
            }

            return Ok( success );
        }

        /// <summary>
        /// Http PUT request to update the current preview image parameters.
        /// </summary>
        /// 
        /// <param name="image">Update PreviewImage.</param>
        /// 
        /// <returns>
        /// Returns OK 200 if status; If fail, returns HttpStatusCode.InternalServerError (500).
        /// </returns>
        /// 
        [ActionName( "putpreviewimage" )]
        public IHttpActionResult PutPreviewImage( [FromBody] PreviewImage image )
        {
            // This bypasses the manager and keeps the image only on the hub manager; a null body
            // clears it, and the response is false exactly when nothing is stored afterwards.
            _hubManager.PreviewImage = image;
            return Ok( _hubManager.PreviewImage != null ? true : false );
        }

        /// <summary>
        /// Http GET request to get the current preview image parameters.
        /// </summary>
        /// 
        /// <returns>
        /// Returns OK 200 if status; 
        /// </returns>
        /// 
        [ActionName( "getpreviewimage" )]
        public IHttpActionResult GetPreviewImage()
        {
            // Returns 200 with a null body until some client has stored an image.
            return Ok( _hubManager.PreviewImage );
        }
        /// <summary>
        /// Http Get request to get AVFramework' AvStatus enum.
        /// </summary>
        /// 
        /// <returns>
        /// Returns OK 200 if status; 
        /// </returns>
        /// 
        [ActionName( "getavstatusenum" )]
        public IHttpActionResult GetAVStatusEnum()
        {
            // This reads the in-memory status kept by the manager, which the start and stop
            // routines update, rather than the stored settings, and it has no null guard on the
            // manager.
            return Ok( _manager.AVStatus );
        }

        #endregion
    }
}
