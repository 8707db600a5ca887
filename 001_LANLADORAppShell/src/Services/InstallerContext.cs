/*
 * Holds the installer's shared state: the package list, the current state, the last error, a sort
 * flag and a status text. Assigning Packages or State broadcasts an InstallerContextChangedMessage
 * carrying this object over the injected messenger. Setting LastException also moves State to
 * ERROR, so it notifies through that setter. ForceSort, StatusMessage and in-place edits to the
 * Packages list change nothing on the messenger, so callers publish those with
 * NotifyContextChanged.
 */
using System;
using System.Collections.Generic;
using LANLADOR.AppShell.AppCore.Messages;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Services
{
    public class InstallerContext
    {
        private IMessenger _messenger;
        private List<InstallerPackage> _packages;
        private InstallerState _state;
        private bool _forceSort;
        private Exception _lastException;
        public List<InstallerPackage> Packages
        {
            get
            {
                return _packages;
            }
            set
            {
                _packages = value;
                OnContextChanged();
            }
        }

        public InstallerState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnContextChanged();
            }
        }

        public Exception LastException
        {
            get
            {
                return _lastException;
            }
            set
            {
                _lastException = value;
                State = InstallerState.ERROR;
            }
        }

        public bool ForceSort
        {
            get
            {
                return _forceSort;
            }
            set
            {
                _forceSort = value;
            }
        }
        
        public string StatusMessage
        {
            get;
            set;
        }

        public InstallerContext(IMessenger messenger) : base()
        {
            // The messenger must be stored before Packages and State are assigned, since both
            // setters send through it; the constructor therefore sends two notifications.
            _messenger = messenger;
            Packages = new List<InstallerPackage>();
            State = InstallerState.IDLE;
        }

        public void NotifyContextChanged()
        {
            OnContextChanged();
        }

        private void OnContextChanged()
        {
            _messenger.Send<InstallerContextChangedMessage>(new InstallerContextChangedMessage(this));
        }
    }
}
