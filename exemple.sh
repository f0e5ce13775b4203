#!/bin/bash
# Démarre la plateforme ePMSI de remplacement (stubs/) sur 127.0.0.1:8765, dossier plateforme/ du répertoire courant, puis lance l'exemple
# avec les arguments donnés (sans argument, il affiche les travaux). Construire d'abord avec test.sh.
racine=$(dirname "$0")
export MONO_IOMAP=all
mono "$racine"/stubs/bin/Debug/net48/Quatevia.ePMSI.exe 8765 plateforme &
plateforme=$!
sleep 1
mono "$racine"/example/bin/Debug/net48/Exemple.exe "$@"
code=$?
kill $plateforme
exit $code
